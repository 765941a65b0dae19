/*
 * Wraps the collections read from the API together with the device, user and storage time of that
 * copy. StorageTime starts at DateTime.MinValue until it is assigned or read from JSON.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace SimStore.SimStore2020.API_Dataformat
{
    public class CollectionsSimplified
    {
        [JsonProperty("collections")]
        public List<CollectionSimplified> Collections { get; set; }

        public string DeviceID { get; set; }

        public DateTime StorageTime { get; set; }
        
        public string UserID { get; set; }

        public CollectionsSimplified()
        {
            StorageTime = DateTime.MinValue;
        }
    }
}
