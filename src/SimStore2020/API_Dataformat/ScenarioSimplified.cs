/*
 * Maps one scenario entry of a collection from JSON: its id, localized name, files, free flag,
 * parent id, end date and latest version. noOfDays derives the days remaining until the end date.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace SimStore.SimStore2020.API_Dataformat
{
    public class ScenarioSimplified
    {

        [JsonProperty("_id")]
        public string _id { get; set; }
        [JsonProperty("name")]
        public LocaleString name { get; set; }
        [JsonProperty("scenarioFiles")]
        public List<ScenarioFile> scenarioFiles { get; set; }
        [JsonProperty("freeScenario")]
        public bool? freeScenario { get; set; }

        [JsonProperty("parentId")]
        public string parentId { get; set; }

        
        [JsonProperty("scenarioEndDate")]
        public string scenarioEndDate { get; set; }
        [JsonProperty("latestVersion")]
        public object latestVersion { get; set; }

        /// <summary>
        /// Computed on each read and excluded from JSON. It counts calendar days from today to the
        /// end date, so an end date three days ahead gives 3 and yesterday gives -1. A null end
        /// date, or one not in yyyy-MM-dd form, makes ParseExact throw.
        /// </summary>
        [JsonIgnore]
        public int noOfDays // can be negative
        {
            get
            {
                int RESUT = (DateTime.ParseExact(scenarioEndDate, "yyyy-MM-dd", CultureInfo.InvariantCulture) - DateTime.Today).Days;

                return RESUT;
            }
        }

        /// <summary>
        /// These defaults keep _id, parentId and scenarioFiles non-null when the JSON omits them.
        /// </summary>
        public ScenarioSimplified()
        {
            _id = "";
            parentId = "";
            scenarioFiles = new List<ScenarioFile>();
        }
    }
}
