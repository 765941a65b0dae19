/*
 * Runs an OpenID Connect authorization-code sign-in inside an embedded Chromium window. The
 * constructor initializes Cef once per process and points the browser at the provider's
 * authorization address, built from the static key, client id and scope. When a frame finishes
 * loading at the local redirect address, the code is taken from the URL and exchanged for tokens
 * (launchAPI). Those tokens are used to read the user's claims (UserInfo), and then a JWT is
 * requested through the Gigya SDK. The results land in the static Data and _userdata, and on
 * success the browser is disposed and the window closes.
 */
using CefSharp;
using CefSharp.Wpf;
using Gigya.Socialize.SDK;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Threading;
using Application = System.Windows.Application;

namespace SimStore.SimStore2020
{
    /// <summary>
    /// Interaction logic for GigyaBrowser.xaml
    /// </summary>
    public partial class GigyaBrowser : System.Windows.Window
    {
        /// <summary>
        /// These static settings are shared by every window; they must be set before a window is
        /// constructed, since the constructor builds the sign-in address from them.
        /// </summary>
        public static String _apiKey = string.Empty;
        public static String _clientId = String.Empty;
        public static String _clientSecret = String.Empty;
        public static String _scope = String.Empty;
        public string address;
        public string AbsoluteUrl;
        public string[] codePart;
        public char[] separator = { '=' };
        /// <summary>
        /// Results of the last sign-in are static so callers can read them after the window closes;
        /// _userdata stays null when either the code or the access token is refused.
        /// </summary>
        public static GigyaBrowser.GigyaLogin Data = null;
        public static UserData _userdata = null;
        public ChromiumWebBrowser_Extended chromeB;
        /// <summary>
        /// client carries the Basic credentials that launchAPI sets as a default header;
        /// userInfoClient has no default headers, so the userinfo call sends only the access token.
        /// </summary>
        public HttpClient client = new HttpClient();
        public HttpClient userInfoClient = new HttpClient();

        public GigyaBrowser()
        {
            InitializeComponent();
            // Cef can be initialized only once per process, so a later login window reuses the
            // first window's settings. The cache path under roaming application data and the
            // persisted session cookies keep the provider's login session across runs.
            if (!Cef.IsInitialized)
            {
                var settings = new CefSettings();
                settings.CachePath = System.IO.Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "Zalrevel Medical", "SimStore2020", "Cache");
                settings.CefCommandLineArgs.Add("renderer-process-limit", "1");
                settings.CefCommandLineArgs.Add("persist_session_cookies", "1");
                settings.CefCommandLineArgs.Add("off-screen-rendering-enabled");
                settings.CefCommandLineArgs.Add("off-screen-frame-rate", "120");
                settings.CefCommandLineArgs.Add("enable-begin-frame-scheduling");
                settings.CefCommandLineArgs.Add("no-proxy-server");
                settings.CefCommandLineArgs.Add("disable-plugins-discovery");
                settings.CefCommandLineArgs.Add("--ssl-version-min", "tls1.2");
                Cef.Initialize(settings);
            }

            chromeB = new ChromiumWebBrowser_Extended();
            chromeB.BrowserSettings.WindowlessFrameRate = 120;
            chromeB.MenuHandler = new ChromiumCustomMenuHandler();
            chromeB.Address = GetAuthorizationAddress();
            MainGrid.Children.Add(chromeB);
            chromeB.FrameLoadEnd += ChromeB_FrameLoadEnd;
        }

        /// <summary>
        /// Property names follow the claim names in the userinfo response so the JSON maps onto
        /// them; expirationToken is not in that response and is filled in by RequestIdToken.
        /// </summary>
        public class UserData
        {
            public string sub { get; set; }
            public string name { get; set; }
            public string family_name { get; set; }
            public string given_name { get; set; }
            public string email { get; set; }
            public string expirationToken { get; set; }
        }


        

        public class GigyaLogin
        {
            public string access_token { get; set; }
            public string token_type { get; set; }
            public int expires_in { get; set; }
            public string id_token { get; set; }
            public string refresh_token { get; set; }
        }

        private void OnClosing(object sender, CancelEventArgs e)
        {
            Log.Info("closing login window");
            e.Cancel = false;
        }
        private void ChromeB_FrameLoadEnd(object sender, FrameLoadEndEventArgs e)
        {
            AbsoluteUrl = e.Url.ToString();


            // Once the login page has loaded, any application-wide cursor override is cleared. The
            // change goes through the dispatcher because FrameLoadEnd is not raised on the WPF
            // thread.
            if (e.Url.ToString().Contains("/oidc/login"))
            {
                chromeB.Find(1, "signup", true, false, false);

                if (chromeB.GetBrowser() != null)
                {
                    Dispatcher dispatcher = System.Windows.Application.Current.Dispatcher;

                    if (dispatcher != null)
                        dispatcher.Invoke(() =>
                        {
                            Mouse.OverrideCursor = null;
                        });
                }
            }
            // The provider redirects here after sign-in, with the authorization code in the query.
            if (AbsoluteUrl.Contains("https://localhost:5050/?code="))
            {
                // The URL is split at the first '=' only: a URL ending in ?code=abc gives abc as
                // the second part, and any later '=' stays inside it.
                codePart = AbsoluteUrl.Split(separator, 2, StringSplitOptions.None);
                address = codePart[1];
                // Result blocks until each request finishes; UserInfo runs only after a token
                // response, because it reads Data.access_token.
                Data = Task.Run(async () => await launchAPI()).Result;
                _userdata = Data != null ? Task.Run(async () => await UserInfo()).Result : null;
                // A refused code or token leaves the window open on the error, signed out.
                if (_userdata == null)
                {
                    return;
                }
                // Its result is not checked: if it fails, expirationToken stays null and the
                // window still closes.
                RequestIdToken();
                Dispatcher dispatcher = System.Windows.Application.Current.Dispatcher;

                if (dispatcher != null)
                    dispatcher.Invoke(() =>
                    {
                        chromeB.Stop();

                        // Ends this window's browser and its subprocess; Cef stays usable for the
                        // next window and other programs' browsers are left alone.
                        chromeB.Dispose();

                        Close();

                    });
            }
        }


        /// <summary>
        /// Exchanges the authorization code for tokens, authenticating the client with HTTP Basic
        /// id:secret; null when the provider refuses.
        /// </summary>
        public async Task<GigyaLogin> launchAPI()
        {
            var accessTokenDict = new Dictionary<string, string>();

            accessTokenDict.Add("grant_type", "authorization_code");
            accessTokenDict.Add("code", address);
            accessTokenDict.Add("redirect_uri", "https://localhost:5050");

            // The header value is the base64 of id:secret; for id a and secret b, that is the
            // base64 of a:b. Setting it on the default headers replaces any earlier value on this
            // client.
            client.DefaultRequestHeaders.Authorization= new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", Convert.ToBase64String(
                        System.Text.ASCIIEncoding.ASCII.GetBytes(
                            string.Format("{0}:{1}", _clientId, _clientSecret))));

            HttpContent formUrlEncodedContent = new FormUrlEncodedContent(accessTokenDict);

            var resp = await client.PostAsync("https://fidm.eu1.gigya.com/oidc/op/v1.0/" + _apiKey + "/token", formUrlEncodedContent);
            if (!resp.IsSuccessStatusCode)
            {
                return null;
            }
            var respBody = await resp.Content.ReadAsStringAsync();

            return JsonConvert.DeserializeObject<GigyaLogin>(respBody);
        }

        /// <summary>
        /// Reads the user's claims with the access token from launchAPI, so Data must already be
        /// set; null when the provider refuses.
        /// </summary>
        public async Task<UserData> UserInfo()
        {
            var accessTokenDict = new Dictionary<string, string>();

            // The access token goes in the form body, not in an Authorization header.
            accessTokenDict.Add("access_token", Data.access_token);

            HttpContent formUrlEncodedContent = new FormUrlEncodedContent(accessTokenDict);

            var resp = await userInfoClient.PostAsync("https://fidm.eu1.gigya.com/oidc/op/v1.0/" + _apiKey + "/userinfo", formUrlEncodedContent);
            if (!resp.IsSuccessStatusCode)
            {
                return null;
            }
            var respBody = await resp.Content.ReadAsStringAsync();

            return JsonConvert.DeserializeObject<UserData>(respBody);
        }

        public bool RequestIdToken()
        {

            // Asks the provider's JWT method, authenticated with the key and secret constants, for
            // a token for the signed-in user. _userdata must already be set, since its sub names
            // the target user, and Send blocks until the reply arrives.
            GSRequest loginReq = new GSRequest(_apiKey, Constants.GIGYA_SECRET_KEY, Constants.GIGYA_GET_JWT_METHOD_NAME, true) { APIDomain = "eu1.gigya.com" };
            loginReq.SetParam(Constants.TARGET_UID_PARAM_NAME, _userdata.sub);
            loginReq.SetParam(Constants.EXPIRATION_PARAM_NAME, Constants.GIGYA_JWT_EXPIRATION_SEC);
            loginReq.SetParam(Constants.USER_KEY_PARAM_NAME, Constants.USER_KEY);
            GSResponse loginResponse = loginReq.Send();

            // Only error code 0 counts as success; in that case, the token from the response data
            // is kept in _userdata.
            if (loginResponse.GetErrorCode() == 0)
            {
                GSObject data = loginResponse.GetData();


                _userdata.expirationToken = data.GetString(Constants.ID_TOKEN_PROPERTY_NAME).ToString();

                return true;
            }
            return false;
        }
        private string GetAuthorizationAddress()
        {
            // Joins the constant parts with the key, client id and scope in that order; empty
            // settings yield empty segments.
            return Constants.GIGYA_ADDRESS_HEAD + _apiKey + Constants.GIGYA_ADDRESS_CLIENT_BODY + _clientId
                + Constants.GIGYA_ADDRESS_SCOPE_BODY + _scope + Constants.GIGYA_ADDRESS_TAIL;
        }
    }
}
