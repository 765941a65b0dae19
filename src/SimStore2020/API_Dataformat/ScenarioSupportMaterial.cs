/*
 * Loads the support material document for a scenario from JSON and lists the files it references.
 * CreateFromJSON first runs the text through SanityConverter.Convert, then maps the resulting
 * JObject onto this type. The content sits in the scenario member, and FindFileURLs passes an
 * APIConfig down to it to build the download list.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SimStore.SimStore2020.API_Dataformat
{
    /*
    <structure name="supportmaterial" title="Support Material" type="document">
        <title>Support Material</title>
        <welcomesentence>Controls creating a support material scenario file.</welcomesentence>

    
*/
    public class ScenarioSupportMaterial
    {

        public static ScenarioSupportMaterial CreateFromJSON(string jsonFile)
        {

            List<string> ignoreElements = new List<string>();
            ignoreElements.Add("block");
            JObject deserFile = SanityConverter.Convert(jsonFile, ignoreElements, "html", "en");

            // Deserialize dataset with single language
            var serial = new Newtonsoft.Json.JsonSerializer();
            // Every deserialization error is marked handled and logged, so a member that fails to
            // map is skipped and the rest of the object still loads.
            serial.Error += (object sender, Newtonsoft.Json.Serialization.ErrorEventArgs args) =>
            {
                args.ErrorContext.Handled = true;
                Log.Error("Unable to deserialize item: " + args.CurrentObject.ToString());
            };
            var res = deserFile.ToObject<ScenarioSupportMaterial>(serial);

            return res;

        }
     


        [JsonProperty("ms")]
        public int ms { get; set; }
        [JsonProperty("query")]
        public string query { get; set; }
        [JsonProperty("scenario")]
        public ScenarioSupportMaterialInformation scenario { get; set; }

        /// <summary>
        /// Returns an empty list when scenario is missing; otherwise the scenario appends its
        /// downloads to this new list.
        /// </summary>
        public List<DownloadItem> FindFileURLs(APIConfig config)
        {

            List<DownloadItem> result = new List<DownloadItem>();
            if (scenario != null)
            {
                scenario.FindFileURLs(config, ref result);
            }

            return result;
        }
    }
}
