/*
 * Maps one collection from the store API, with its id, its name and the simplified scenarios it
 * contains, under the JSON field names given.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace SimStore.SimStore2020.API_Dataformat
{
    public class CollectionSimplified
    {
        [JsonProperty("_id")]
        public string _id { get; set; }
        [JsonProperty("name")]
        public string name { get; set; }
        [JsonProperty("scenarios")]
        public List<ScenarioSimplified> scenarios { get; set;  }
    }
}
