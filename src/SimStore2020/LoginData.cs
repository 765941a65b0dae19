using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace SimStore.SimStore2020
{
    /// <summary>
    /// The signed-in user as stored on disk, one record for the current user and one backup per
    /// user.
    /// </summary>
    public class LoginData
    {
        public DateTime TokenExpiration { get; set; }
        public string SignInName { get; set; }
        public string UserID { get; set; }
        public string Email_ID { get; set; }
        public string UserDisplayName { get; set; }
        public string GivenName { get; set; }
        public string FamilyName { get; set; }
        public string AccessToken { get; set; }
        public bool NeedCredential { get; set; }
        public bool OfflineButSignedIn { get; set; }
        public bool AutoSignOut { get; set; }
        public Subscription Subscription { get; set; }
        public List<WhitelistScenario> WhitelistScenarios { get; set; }
        public DateTime SyncTime { get; set; }
        public string DeviceID { get; set; }
        public DateTime StorageTime { get; set; }

        /// <summary>
        /// A separate record with the same stored values.
        /// </summary>
        public LoginData Copy()
        {
            return JsonConvert.DeserializeObject<LoginData>(JsonConvert.SerializeObject(this));
        }

        /// <summary>
        /// A user with a token that has not expired. An offline record counts only until the
        /// offline grace of its subscription ends.
        /// </summary>
        [JsonIgnore]
        public bool IsLoggedIn
        {
            get
            {
                if (String.IsNullOrEmpty(UserID) || TokenExpiration <= DateTime.Now)
                {
                    return false;
                }
                if (OfflineButSignedIn)
                {
                    return Subscription != null && DateTime.Now < Subscription.OfflineGraceExpirationDate;
                }
                return true;
            }
        }
    }

    public class WhitelistScenario
    {
        public string scenarioId { get; set; }

        /// <summary>
        /// DateTime.MinValue means the entry has no end date.
        /// </summary>
        public DateTime validTo { get; set; }
    }
}
