// Stand-in for the sign-in service's SDK (Gigya.Socialize.SDK): a plain stand-in that lets SimStore run.
// It reaches no server. Accounts come from a local JSON file that the user writes, named by the
// appSetting "signInAccountsFile" and read on each Send:
//   [ { "email": "...", "password": "...", "UID": "...", "firstName": "...", "lastName": "..." } ]
// If the setting is empty or the file is missing, every login answers 403042.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Gigya.Socialize.SDK
{
    /// <summary>A JSON object as answered by the service.</summary>
    public class GSObject
    {
        internal readonly JObject Json;

        public GSObject() : this(new JObject()) { }

        internal GSObject(JObject json) { Json = json ?? new JObject(); }

        /// <summary>The value under the key as a string, or null when there is none.</summary>
        public string GetString(string key) => Json[key]?.Type == JTokenType.Null ? null : (string)Json[key];

        public override string ToString() => Json.ToString(Formatting.None);
    }

    /// <summary>An error code (0 for success) and the data of one answer.</summary>
    public class GSResponse
    {
        private readonly int _errorCode;
        private readonly JObject _data;

        internal GSResponse(int errorCode, JObject data = null)
        {
            _errorCode = errorCode;
            _data = data ?? new JObject();
        }

        public int GetErrorCode() => _errorCode;

        public GSObject GetData() => new GSObject(_data);

        public T GetData<T>() => _data.ToObject<T>();
    }

    /// <summary>One call to the service, answered from the local accounts file.</summary>
    public class GSRequest
    {
        public const string AccountsFileSetting = "signInAccountsFile";

        private const int InvalidLoginId = 403042, UnknownUser = 403005, MissingParameter = 400002,
                          UnsupportedMethod = 400006, BadAccountsFile = 500001;

        private readonly string _method;
        private readonly Dictionary<string, object> _params = new Dictionary<string, object>();

        public string APIDomain { get; set; }

        public GSRequest(string apiKey, string secretKey, string method, GSObject clientParams, bool useHttps, string userKey)
        {
            _method = method;
            if (clientParams != null)
                foreach (var p in clientParams.Json.Properties())
                    _params[p.Name] = p.Value.ToObject<object>();
        }

        public GSRequest(string apiKey, string secretKey, string method, bool useHttps)
            : this(apiKey, secretKey, method, null, useHttps, null) { }

        public void SetParam(string key, string value) => _params[key] = value;

        public void SetParam(string key, int value) => _params[key] = value;

        public GSResponse Send()
        {
            List<Account> accounts;
            try { accounts = LoadAccounts(); }
            catch (Exception e) when (e is JsonException || e is IOException || e is UnauthorizedAccessException)
            {
                return new GSResponse(BadAccountsFile);
            }

            switch (_method)
            {
                case "accounts.login": return Login(accounts);
                case "accounts.getJWT": return GetJwt(accounts);
                default: return new GSResponse(UnsupportedMethod);
            }
        }

        private GSResponse Login(List<Account> accounts)
        {
            string loginId = Param("loginID"), password = Param("password");
            var account = accounts.FirstOrDefault(a => loginId != null && password != null
                && string.Equals(a.email, loginId, StringComparison.OrdinalIgnoreCase) && a.password == password);
            if (account == null)
                return new GSResponse(InvalidLoginId);
            return new GSResponse(0, new JObject
            {
                ["UID"] = account.UID,
                ["profile"] = new JObject { ["email"] = account.email, ["firstName"] = account.firstName, ["lastName"] = account.lastName },
            });
        }

        private GSResponse GetJwt(List<Account> accounts)
        {
            string uid = Param("targetUID");
            if (uid == null || !long.TryParse(Param("expiration"), out long expiration))
                return new GSResponse(MissingParameter);
            var account = accounts.FirstOrDefault(a => a.UID == uid);
            if (account == null)
                return new GSResponse(UnknownUser);

            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            var header = new JObject { ["alg"] = "none", ["typ"] = "JWT" };
            var payload = new JObject { ["sub"] = account.UID, ["exp"] = now + expiration, ["iat"] = now, ["email"] = account.email };
            string token = Base64Url(header) + "." + Base64Url(payload) + ".";
            return new GSResponse(0, new JObject { ["id_token"] = token });
        }

        private string Param(string key) =>
            _params.TryGetValue(key, out object value) && value != null ? Convert.ToString(value) : null;

        private static string Base64Url(JObject json) =>
            Convert.ToBase64String(Encoding.UTF8.GetBytes(json.ToString(Formatting.None)))
                   .TrimEnd('=').Replace('+', '-').Replace('/', '_');

        /// <summary>The accounts in the file named by the setting; none if the setting is empty or the file is missing.</summary>
        private static List<Account> LoadAccounts()
        {
            string path = ConfigurationManager.AppSettings[AccountsFileSetting];
            if (string.IsNullOrWhiteSpace(path))
                return new List<Account>();
            path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Environment.ExpandEnvironmentVariables(path.Trim()));
            if (!File.Exists(path))
                return new List<Account>();
            var accounts = JsonConvert.DeserializeObject<List<Account>>(File.ReadAllText(path));
            return accounts?.Where(a => a != null).ToList() ?? new List<Account>();
        }

        private sealed class Account
        {
            public string email { get; set; }
            public string password { get; set; }
            public string UID { get; set; }
            public string firstName { get; set; }
            public string lastName { get; set; }
        }
    }
}
