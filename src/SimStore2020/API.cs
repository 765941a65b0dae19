using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SimStore.SimStore2020.API_Dataformat;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace SimStore.SimStore2020
{
    // Calls to the content service. Each call sets ApiException.StatusCode and answers null
    // (false for SignOut) on failure instead of throwing.
    public class API
    {
        private static readonly HttpClient _client = new HttpClient() { Timeout = TimeSpan.FromSeconds(30) };

        public APIException ApiException => APIException.Get();

        // Read on every call, so tests can change them at run time.
        private static string BaseUrl => Setting("ss2020baseURL", Constants.DEFAULT_BASE_URL);
        private static string CollectionsUrl => Setting("ss2020CollectionsURL", Constants.DEFAULT_COLLECTIONS_URL);
        private static string SubscriptionUrl => Setting("ss2020SubscriptionURL", Constants.DEFAULT_SUBSCRIPTION_URL);

        private static string Setting(string key, string defaultValue)
        {
            string value = ConfigurationManager.AppSettings.Get(key);
            return String.IsNullOrEmpty(value) ? defaultValue : value;
        }

        public async Task<Subscription> GetSubscription()
        {
            return Parse<Subscription>(await Send(HttpMethod.Get, SubscriptionUrl, true, true).ConfigureAwait(false));
        }

        public async Task<List<WhitelistScenario>> GetScenarioWhitelist()
        {
            return Parse<List<WhitelistScenario>>(await Send(HttpMethod.Get, BaseUrl + "whitelist", true, true).ConfigureAwait(false));
        }

        // All of the user's collections when collectionGuid is empty, else that one, which may
        // also come as the collection object itself.
        public async Task<CollectionsSimplified> GetCollectionsSimplified(string collectionGuid)
        {
            string url = String.IsNullOrEmpty(collectionGuid) ? CollectionsUrl : CollectionsUrl.TrimEnd('/') + "/" + Uri.EscapeDataString(collectionGuid);
            JObject obj = Parse<JObject>(await Send(HttpMethod.Get, url, true, true).ConfigureAwait(false));
            if (obj != null && obj["collections"] == null && obj["_id"] != null)
            {
                obj = new JObject(new JProperty("collections", new JArray(obj)));
            }
            return Parse<CollectionsSimplified>(obj?.ToString());
        }

        // The body of a successful GET without the user's token, else null. With setStatusCode
        // false the shared status is left alone, for a mere connectivity probe.
        public Task<string> GetHttpContentWithoutToken(string url, bool setStatusCode)
        {
            return Send(HttpMethod.Get, url, false, setStatusCode);
        }

        public async Task<bool> SignOut()
        {
            return await Send(HttpMethod.Post, BaseUrl + "signout", true, true).ConfigureAwait(false) != null;
        }

        // Streams a file to localPath; url is relative to the base address (an absolute one is
        // used as it is), the token goes only to its host, bytesRead gets the bytes written so
        // far. The shared status is left alone: a missing file says nothing about the account.
        public async Task<bool> DownloadFile(string url, string localPath, Action<long> bytesRead)
        {
            try
            {
                Uri address = new Uri(new Uri(BaseUrl), url);
                using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, address))
                {
                    string token = GetToken();
                    if (token != null && address.Host == new Uri(BaseUrl).Host)
                    {
                        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
                    }
                    using (HttpResponseMessage response = await _client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false))
                    {
                        if (!response.IsSuccessStatusCode)
                        {
                            Log.Error("SimStore2020, download of " + address + " answered " + (int)response.StatusCode);
                            return false;
                        }
                        using (Stream input = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
                        using (FileStream output = File.Create(localPath))
                        {
                            byte[] buffer = new byte[81920];
                            long total = 0;
                            int read;
                            while ((read = await input.ReadAsync(buffer, 0, buffer.Length).ConfigureAwait(false)) > 0)
                            {
                                await output.WriteAsync(buffer, 0, read).ConfigureAwait(false);
                                total += read;
                                bytesRead?.Invoke(total);
                            }
                        }
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                Log.Error(e, "SimStore2020, failed to download " + url);
                return false;
            }
        }

        // The current login's token, or null when there is none that has not expired.
        private static string GetToken()
        {
            LoginData login = SimStore2020Manager.Get()._LoginData;
            if (login == null || String.IsNullOrEmpty(login.AccessToken) || login.TokenExpiration <= DateTime.Now)
            {
                return null;
            }
            return login.AccessToken;
        }

        // The body of a 2xx answer ("" when empty), else null.
        private async Task<string> Send(HttpMethod method, string url, bool withToken, bool setStatusCode)
        {
            APIException.APIStatusCodes status;
            string body = null;
            try
            {
                using (HttpRequestMessage request = new HttpRequestMessage(method, url))
                {
                    if (withToken)
                    {
                        string token = GetToken();
                        if (token == null)
                        {
                            Log.Info("SimStore2020, no valid token for " + url);
                            if (setStatusCode)
                            {
                                ApiException.StatusCode = APIException.APIStatusCodes.AcquireNewTokenFailure;
                            }
                            return null;
                        }
                        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
                    }
                    using (HttpResponseMessage response = await _client.SendAsync(request).ConfigureAwait(false))
                    {
                        status = ToStatusCode(response.StatusCode);
                        if (status == APIException.APIStatusCodes.OK)
                        {
                            body = await response.Content.ReadAsStringAsync().ConfigureAwait(false) ?? "";
                        }
                        else
                        {
                            Log.Info("SimStore2020, " + method + " " + url + " answered " + (int)response.StatusCode);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Refused, unreachable or timed out means nothing answered.
                HttpWebResponse answer = (e as WebException)?.Response as HttpWebResponse;
                bool noAnswer = e is WebException || e is HttpRequestException || e is OperationCanceledException;
                status = answer != null ? ToStatusCode(answer.StatusCode)
                    : noAnswer ? APIException.APIStatusCodes.ConnectionFailure : APIException.APIStatusCodes.Undefined;
                Log.Error(e, "SimStore2020, " + method + " " + url + " failed");
            }
            if (setStatusCode)
            {
                ApiException.StatusCode = status;
            }
            return body;
        }

        private static APIException.APIStatusCodes ToStatusCode(HttpStatusCode code)
        {
            switch (code)
            {
                case HttpStatusCode.Unauthorized:
                    return APIException.APIStatusCodes.Unauthorized;
                case HttpStatusCode.Forbidden:
                    return APIException.APIStatusCodes.Forbidden;
                case HttpStatusCode.NotFound:
                    return APIException.APIStatusCodes.NotFound;
            }
            return (int)code >= 200 && (int)code < 300 ? APIException.APIStatusCodes.OK : APIException.APIStatusCodes.Undefined;
        }

        // Null for a missing or unreadable body; the status stays what the answer set.
        private static T Parse<T>(string json) where T : class
        {
            try
            {
                return String.IsNullOrEmpty(json) ? null : JsonConvert.DeserializeObject<T>(json);
            }
            catch (Exception e)
            {
                Log.Error(e, "SimStore2020, unreadable answer from the content service");
                return null;
            }
        }
    }
}
