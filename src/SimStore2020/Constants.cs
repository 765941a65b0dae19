using System.Configuration;

namespace SimStore.SimStore2020
{
    public static class Constants
    {
        // Results of SwitchLoginUser and SwitchUserData.
        public const int SWITCHUSER_LOGIN_SUCCESS = 0;
        public const int SWITCHUSER_LOGIN_FAIL = 1;
        public const int SWITCHUSER_LOGIN_PENDING = 2;
        public const int OFFLINE_SWITCHUSER_SUCCESS = 3;

        // Kinds of reminder window.
        public const string OFFLINE_NAG = "OfflineNag";
        public const string SUBSCRIPTION_NAG = "SubscriptionNag";

        // Offline days left for which the reminder shows the "offline too long" panel.
        public const int GRACE_PERIOD_MAX = 10;
        public const int GRACE_PERIOD_MIN = 0;

        // Start link: lleap=lleap://scenario/<id>?username=<name>&userid=<id>
        public const string LLEAP_URL = "lleap://";
        public const string LLEAP_SCENARIO_URL = "scenario/";
        public const string LLEAP_COLLECTION_URL = "collection/";

        public const string DEFAULT_SCENARIO_CLOUD_URL = "https://scenariocloud.example";

        // Content service; the settings ss2020baseURL, ss2020CollectionsURL and
        // ss2020SubscriptionURL replace these.
        public const string DEFAULT_BASE_URL = "https://api.scenariocloud.example/";
        public const string DEFAULT_COLLECTIONS_URL = DEFAULT_BASE_URL + "collections";
        public const string DEFAULT_SUBSCRIPTION_URL = DEFAULT_BASE_URL + "subscription";

        // Sign-in service methods and parameters.
        public const string GIGYA_ACCOUNT_LOGIN_METHOD_NAME = "accounts.login";
        public const string GIGYA_GET_JWT_METHOD_NAME = "accounts.getJWT";
        public const string LOGIN_ID_PARAM_NAME = "loginID";
        public const string PASSWORD_PARAM_NAME = "password";
        public const string TARGET_UID_PARAM_NAME = "targetUID";
        public const string EXPIRATION_PARAM_NAME = "expiration";
        public const string USER_KEY_PARAM_NAME = "userKey";
        public const string ID_TOKEN_PROPERTY_NAME = "id_token";
        // 90 days.
        public const int GIGYA_JWT_EXPIRATION_SEC = 7776000;
        public const string GIGYA_EU_API_DOMAIN = "eu1.accounts.example";
        public const string GIGYA_ADDRESS_HEAD = "https://accounts.example/oidc/op/v1.0/";
        public const string GIGYA_ADDRESS_CLIENT_BODY = "/authorize?response_type=code&client_id=";
        public const string GIGYA_ADDRESS_SCOPE_BODY = "&scope=";
        public const string GIGYA_ADDRESS_TAIL = "&redirect_uri=https://localhost:5050";

        // Secrets and keys are not part of the source: the settings signInUserKey and
        // signInUserSecret give the key and secret that sign the sign-in requests (default empty).
        public static readonly string GIGYA_SECRET_KEY = ConfigurationManager.AppSettings.Get("signInUserSecret") ?? "";
        public static readonly string USER_KEY = ConfigurationManager.AppSettings.Get("signInUserKey") ?? "";
    }
}
