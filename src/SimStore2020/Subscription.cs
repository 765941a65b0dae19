using System;

namespace SimStore.SimStore2020
{
    public enum SubscriptionSize
    {
        None,
        Small,
        Medium,
        Large,
        Forever
    }

    public enum SubScriptionLevel
    {
        None,
        Basic,
        Professional
    }

    public class Subscription
    {
        public DateTime ExpirationDate { get; set; }
        public bool IsExpired { get; set; }
        public bool IsTrial { get; set; }
        public int OfflineGraceDays { get; set; }
        public DateTime OfflineGraceExpirationDate { get; set; }
        public bool RenewsAutomatically { get; set; }
        public SubScriptionLevel SubscriptionLevel { get; set; }
        public SubscriptionSize SubscriptionSize { get; set; }
        public DateTime TrialExpirationDate { get; set; }
        public string OrganizationId { get; set; }

        /// <summary>
        /// A forever subscription stays valid whatever its dates say; any other is valid until
        /// it is marked expired or its end date (the trial's, for a trial) has passed.
        /// </summary>
        public bool IsValid(DateTime now)
        {
            if (SubscriptionSize == SubscriptionSize.Forever)
            {
                return true;
            }
            if (IsExpired)
            {
                return false;
            }
            return now < (IsTrial ? TrialExpirationDate : ExpirationDate);
        }
    }
}
