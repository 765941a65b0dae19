/*
 * Carries the JSON "_ref" property that names a referenced asset.
 */
using Newtonsoft.Json;

namespace SimStore.SimStore2020.API_Dataformat
{
    public class ReferencedAsset
    {
        [JsonProperty("_ref")]
        public string _ref { get; set; }
    }
}
