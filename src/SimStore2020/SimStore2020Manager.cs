/*
 * Holds the signed-in user's state for a content store and decides whether scenario files may be
 * opened. One shared instance, reached through Get, loads the stored login and content at
 * construction. It then signs users in through a modal window, refreshes the subscription and
 * scenario whitelist from the API, and persists the result through LoginDataManager and a folder
 * of per-user backup files. Startup arguments can name a scenario or collection, whose scenario
 * IDs are kept as forced scenarios. Sync, user switching and the license checks all read and write
 * the same _loginData, and _syncInProgress stops a sync from starting while another sync or a user
 * switch is running.
 */
using Lleap.EventHub.Handler.Services;
using Newtonsoft.Json;
using Simbox.Client;
using SimStore.SimStore2020;
using SimStore.SimStore2020.API_Dataformat;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace SimStore.SimStore2020
{
    /// <summary>
    /// License answers such as IsLicenseValid and IsSubscriptionValid depend on _loginData being
    /// current, which EnsureLoggedIn, Sync and the login and switch methods refresh.
    /// </summary>
    public class SimStore2020Manager : ILicenseChecker
    {
        /// <summary>
        /// Raised by Login after a successful sign-in and before the subscription refresh, carrying
        /// the name and email taken from SignInWindow._userdata.
        /// </summary>
        public event SigningInProgressEventHandler SigingInProgress;

        /// <summary>
        /// The single shared instance, created on the first call to Get.
        /// </summary>
        private static SimStore2020Manager _instance;

        /// <summary>
        /// Reads and writes the current login's storage file and the per-user backup entries.
        /// </summary>
        private LoginDataManager _loginDataManager;
        /// <summary>
        /// The user currently signed in; login, logout and switching replace the whole object, so a
        /// reference kept by a caller can go stale.
        /// </summary>
        private LoginData _loginData;
        /// <summary>
        /// Snapshot of the previous user taken by SwitchLoginUser; SwitchUserData and a failed
        /// subscription refresh during a switch restore _loginData from it.
        /// </summary>
        private LoginData _lastLoginData;
        private API _api;
        private ContentManager _content;
        private Login _login;

        /// <summary>
        /// Scenario IDs requested by startup arguments; ParseStartupArgumentsAsync fills it and
        /// GetForcedScenarioFiles turns it into files.
        /// </summary>
        private List<string> _forcedScenarioIDs = new List<string>();

        /// <summary>
        /// Set while a content sync or a user switch runs; Sync returns an empty result instead of
        /// starting when it is already set.
        /// </summary>
        private bool _syncInProgress;

        /// <summary>
        /// Set by SwitchUserData for the length of its interactive login and exposed through
        /// IsSwitchingInProgress.
        /// </summary>
        private bool _isSwitchUserInProgress;

        /// <summary>
        /// Lets other code set or clear the sync guard directly, outside the handling in Sync.
        /// </summary>
        public bool _SyncInProgress { get => _syncInProgress; set => _syncInProgress = value; }

        /// <summary>
        /// Creates the shared instance on first use; the constructor loads stored data, so the
        /// first call does file work and may end the process.
        /// </summary>
        public static SimStore2020Manager Get()
        {
            if (_instance == null)
            {
                _instance = new SimStore2020Manager();
            }
            return _instance;
        }

        private bool startedApplicationFromScenarioCloud = false;
        public bool StartedApplicationFromScenarioCloud
        {
            get => startedApplicationFromScenarioCloud;
            set => startedApplicationFromScenarioCloud = value;
        }

        /// <summary>
        /// Returns the live list, so changes made by ParseStartupArgumentsAsync are visible through
        /// a reference taken earlier.
        /// </summary>
        public List<string> _ForcedScenarioIDs => _forcedScenarioIDs;
        public API API
        {
            get
            {
                return _api;
            }
        }

        public Login _Login
        {
            get
            {
                return _login;
            }
            set
            {
                _login = value;
            }
        }

        public LoginData _LoginData
        {
            get => _loginData;
            set => _loginData = value;
        }

        public LoginData _LastLoginData
        {
            get => _lastLoginData;
            set => _lastLoginData = value;
        }

        public ContentManager _ContentManager
        {
            get { return _content; }
            private set { _content = value; }
        }

        public bool IsSwitchingInProgress
        {
            get
            {
                return _isSwitchUserInProgress;
            }
            set
            {
                _isSwitchUserInProgress = value;
            }
        }
        /// <summary>
        /// InitializeManager has to run before ReloadLocalData because it creates the managers that
        /// ReloadLocalData uses. The process then ends with exit code 1, after a one-second pause,
        /// when debug configuration is present, no debugger is attached and the entry assembly path
        /// is known, not empty and not an mstest.exe path.
        /// </summary>
        private SimStore2020Manager()
        {
            InitializeManager();
            ReloadLocalData();
            string path = "";
            // CodeBase is lowercased so the mstest.exe suffix test ignores case; a missing entry
            // assembly gives a null path, which skips the exit below.
            path = Assembly.GetEntryAssembly()?.GetName()?.CodeBase?.ToLowerInvariant();

            if (IsUsingForbiddenDebugData && !Debugger.IsAttached
                && (path != null && !(path.EndsWith("mstest.exe") || path == "")))
            {
                Log.Error("You may only use debug data during development");
                Thread.Sleep(1000);
                Environment.Exit(1);
            }
        }

        /// <summary>
        /// The stored login is read into _loginData first, because the content lookup is keyed by
        /// that login's UserID.
        /// </summary>
        public void ReloadLocalData()
        {
            _loginDataManager.UpdateFromStorageFile(ref _loginData);
            _content.UpdateFromStorageFile(_loginData.UserID);
        }

        private void InitializeManager()
        {
            _loginDataManager = new LoginDataManager();
            _loginData = new LoginData();
            _lastLoginData = new LoginData();
            _api = new API();
            _content = new ContentManager();
            _login = new Login();

            // Both logins start with DateTime.MinValue as their token expiration, a value that
            // lies before any real time.
            _loginData.TokenExpiration = DateTime.MinValue;
            _lastLoginData.TokenExpiration = DateTime.MinValue;
        }

        /// <summary>
        /// The network counts as available only if a stream to the fixed content address opens; any
        /// exception is logged and gives false. The call blocks the calling thread until the
        /// request succeeds or fails.
        /// </summary>
        public bool CheckForInternetConnection()
        {
            using (var client = new WebClient())
            {
                try
                {
                    using (client.OpenRead("https://content-portal.example/"))
                    {
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("No Internet connection avaialable: Details " + ex.Message);
                    return false;
                }
            }
        }

        /// <summary>
        /// Returns the text from start up to, but not including, end; a negative end counts back
        /// from the end of the string. Example: Slice("abcdef", 1, -2) turns end into 6 - 2 = 4, so
        /// the length is 3 and the result is "bcd". Substring throws if the range falls outside the
        /// string.
        /// </summary>
        public string Slice(string source, int start, int end)
        {
            if (end < 0) 
            {
                end = source.Length + end;
            }
            int len = end - start;
            return source.Substring(start, len);
        }

        /// <summary>
        /// Returns the first argument that begins with "lleap=" in any letter case, whole and with
        /// that prefix, or an empty string when args is null, empty or has no such entry.
        /// </summary>
        private string GetScenarioCloudWebURL(string[] args)
        {
            if (args != null) 
            {
                if (args.Length > 0)
                {
                    foreach (var arg in args)
                    {
                        if (arg.ToLower().StartsWith("lleap="))
                        {
                            return arg;
                        }
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Runs synchronously and blocks on several tasks and dialogs. It acts only when the
        /// argument contains Constants.LLEAP_URL and has both a "username=" and a "&amp;userid="
        /// part. It first makes sure the named user is signed in, by a fresh login, by switching to
        /// a matching backup user, or by keeping the current user when both values already match.
        /// It then records the requested scenario, or every scenario of the requested collection,
        /// in _forcedScenarioIDs.
        /// </summary>
        public void ParseStartupArgumentsAsync(string[] args)
        {
            string input = GetScenarioCloudWebURL(args);
            if (input.IndexOf(Constants.LLEAP_URL, StringComparison.InvariantCultureIgnoreCase) >= 0)
            {
                string collectionID;
                string loginID = string.Empty;
                string userID = string.Empty;

                bool foundActiveUserInBackup = false;

                string[] strSubUserId = { "username=", "&userid=" };
                // Splitting on both markers gives the text before "username=", the login name, and
                // everything after "&userid=". Example: "...?username=ann&userid=42" gives three
                // pieces, so loginID is "ann" and userID is "42". With fewer than three pieces
                // nothing else happens.
                var confirmSubList = input.Split(strSubUserId, System.StringSplitOptions.None);

                // If tried to open a collection or scenario from ScenarioCloud
                if (confirmSubList != null && confirmSubList.Length > 2)
                {
                    loginID = confirmSubList[1];
                    userID = confirmSubList[2];

                    // If backup login list is null, user is not logged into SimStore and prompt to login.
                    var lastUserList = GetBackupUserList();
                    // GetBackupUserList returns an empty list rather than null when no backups
                    // exist, so this branch is the no-stored-user case. Before Login runs,
                    // _loginData is replaced by a fresh object with an expiration of now.
                    if (lastUserList?.Count == 0)
                    {
                        System.Windows.MessageBox.Show(String.Format(Properties.Resources.NoUserLoggedInInfo, loginID), Properties.Resources.NoUserLoggedInTitle, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                        _loginData = new LoginData();
                        _loginData.TokenExpiration = System.DateTime.Now;
                        if (Login())
                        {
                            Log.Info($"User has successfully logged in with username {loginID}");
                        }
                        else
                        {
                            Log.Info($"Login failed with username {loginID}");
                        }
                    }
                    else
                    {
                        // If the login email does not match last logged in user, compare in user list.
                        if (loginID.CompareTo(_loginData.SignInName) != 0 || userID.CompareTo(_loginData.UserID) != 0)
                        {
                            // Only a backup whose SignInName and UserID both equal the requested
                            // values is used, and the loop stops at the first match.
                            foreach (LoginData backupUser in lastUserList)
                            {
                                // Update login data with matching user from backup list
                                if (loginID.CompareTo(backupUser.SignInName) == 0 && userID.CompareTo(backupUser.UserID) == 0)
                                {
                                    foundActiveUserInBackup = true;
                                    // SwitchLoginUser runs on a pool thread and .Result blocks
                                    // until it finishes.
                                    int error = Task.Run(async () => await SwitchLoginUser(backupUser)).Result;
                                    // The pending code means the backup had no usable token or
                                    // needed credentials; SwitchUserData then shows the sign-in
                                    // window and restores the previous user if that fails.
                                    if (error == Constants.SWITCHUSER_LOGIN_PENDING)
                                    {
                                        error = SwitchUserData();
                                    }

                                    if (error == Constants.SWITCHUSER_LOGIN_SUCCESS)
                                    {
                                        Log.Info($"User successfully switched to {loginID}");
                                    }
                                    break;
                                }
                            }
                            // If not found in the list, show relogin window.
                            if (!foundActiveUserInBackup)
                            {
                                // Shown when no backup matches: the message names the current and
                                // the requested user, and the current login is cleared before the
                                // sign-in window opens.
                                System.Windows.MessageBox.Show(string.Format(Properties.Resources.DifferentUser, _loginData.SignInName, loginID), Properties.Resources.DifferentUserTitle, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                                _loginData = new LoginData();
                                _loginData.TokenExpiration = System.DateTime.Now;
                                if (Login())
                                {
                                    Log.Info($"User has successfully logged in with username {loginID}");
                                }
                                else
                                {
                                    Log.Info($"Login failed with username {loginID}");
                                }
                            }
                        }
                    }

                    // constraint is the text after the marker, cut at its first space if there is
                    // one.
                    string constraint = input.Substring(input.IndexOf(Constants.LLEAP_URL, StringComparison.InvariantCultureIgnoreCase) + Constants.LLEAP_URL.Length);

                    if (constraint.Contains(" "))
                    {
                        constraint = constraint.Substring(0, constraint.IndexOf(" "));
                    }

                    if (constraint.StartsWith(Constants.LLEAP_SCENARIO_URL, StringComparison.InvariantCultureIgnoreCase))
                    {
                        string[] scenarioSubs = { Constants.LLEAP_SCENARIO_URL, "?username=" };
                        // Because constraint starts with the scenario prefix, the split gives an
                        // empty first piece, then the ID, then the user part. Example: prefix +
                        // "abc?username=ann" gives ["", "abc", "ann"], so the ID is "abc". The
                        // forced list then holds only this ID.
                        string scenarioIDAfterSubstring = constraint.Split(scenarioSubs, System.StringSplitOptions.None)[1];

                        _forcedScenarioIDs.Clear();
                        _forcedScenarioIDs.Add(scenarioIDAfterSubstring);

                    }
                    else if (constraint.StartsWith(Constants.LLEAP_COLLECTION_URL, StringComparison.InvariantCultureIgnoreCase))
                    {
                        string[] collectionSubs = { Constants.LLEAP_COLLECTION_URL, "?username=" };
                        // Split the same way as a scenario link, so index 1 is the collection ID.
                        collectionID = constraint.Split(collectionSubs, System.StringSplitOptions.None)[1];

                        _forcedScenarioIDs.Clear();

                        // for the case where collection data is not loaded yet.
                        // added api call.
                        CollectionsSimplified collectionsSimplified = GetCollections();

                        // Cached collections are used first; only when none are loaded is this
                        // collection fetched from the API, with the call blocked on.
                        if (collectionsSimplified.Collections == null)
                        {
                            collectionsSimplified = Task.Run(() => GetSimplifiedCollections(collectionID)).Result;
                        }

                        // The null-conditional covers the fetch, which gives null when the API
                        // returned nothing.
                        if (collectionsSimplified?.Collections != null)
                        {
                            foreach (var collection in collectionsSimplified.Collections)
                            {

                                // IDs are compared ignoring case, and every scenario of each
                                // matching collection is added.
                                if (collection._id.Equals(collectionID, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    foreach (var scenario in collection.scenarios)
                                    {
                                        _forcedScenarioIDs.Add(scenario._id);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fetches the simplified collections for one collection ID and, when the API returns data,
        /// stores it as the content manager's collection cache. On an exception the error is logged
        /// and the existing cache is returned.
        /// </summary>
        private CollectionsSimplified GetSimplifiedCollections(String collectionGuid)
        {
            try
            {
                var result = Task.Run(async () => await _api.GetCollectionsSimplified(collectionGuid));

                // A failed fetch keeps the collections already loaded.
                if (result.Result == null)
                {
                    return null;
                }

                _ContentManager.Collections = result.Result;
            }
            catch (Exception e)
            {
                Log.Error("Exception in GetSimplifiedCollections" + e.Message);
            }
            return _ContentManager.Collections;
        }

        /// <summary>
        /// Builds the list the caller opens. A found scenario adds its file path, or, for a
        /// .patientcase file, the patient ID from FindPatientByFile; an unknown ID is passed
        /// through as it is. The list can therefore mix paths, patient IDs and raw scenario IDs, in
        /// the order of _forcedScenarioIDs.
        /// </summary>
        public List<string> GetForcedScenarioFiles()
        {
            List<string> scenarioFiles = new List<string>();
            foreach (string scenarioID in _forcedScenarioIDs)
            {
                ScenarioSimplified scenario = FindScenarioByID(scenarioID);
                if (scenario != null)
                {
                    // A scenario with no local file is left out of the list.
                    var scenarioFile = FindScenarioFile(scenario);
                    if (scenarioFile != null )
                    {
                        if (scenarioFile.EndsWith(".patientcase", StringComparison.InvariantCultureIgnoreCase))
                        {
                            scenarioFiles.Add(FindPatientByFile(scenarioFile));
                        }
                        else
                        {
                            scenarioFiles.Add(scenarioFile);
                        }
                    }
                }
                else
                {
                    // lleap collection URLs are script specific and not TE specific
                    // adding check for scenario before going ahead with simbclient creation to avoid
                    // multiple instances of te.
                    scenarioFiles.Add(scenarioID);
                }
            }
            return scenarioFiles;
        }


        // this is a blocking method. UI should be show first and then login method call
        public bool Login()
        {
            // Blocks until the sign-in window closes. A non-empty ss2020TestLoginData setting
            // replaces the window with login data deserialized from that JSON. Otherwise the modal
            // window runs on the application's UI dispatcher, and sign-in succeeds only if it left
            // complete data in the static SignInWindow._userdata. After success the subscription
            // refresh decides the result; after a failed sign-in a blank login replaces the stored
            // one.
            Log.Info("SimStore2020, show login window");
            bool success = true;

            if (!String.IsNullOrEmpty(ConfigurationManager.AppSettings.Get("ss2020TestLoginData")))
            {
                _loginData = JsonConvert.DeserializeObject<LoginData>(ConfigurationManager.AppSettings.Get("ss2020TestLoginData"));
                success = true;
            }
            else
            {
                Dispatcher dispatcher = Application.Current.Dispatcher;
                if (dispatcher != null)
                {
                    // Invoke is synchronous, so success is settled before the code below reads it,
                    // even when Login is called from a background thread.
                    dispatcher.Invoke(() =>
                    {
                        SignInWindow signIn;
                        try
                        {
                            signIn = new SignInWindow(Lleap.EventHub.Handler.Services.LleapEventHubHandler.LleapEventHubHandlerService.Instance(null));
                            signIn.ShowDialog();

                            // Sign-in counts as successful only when the window left user data and
                            // IsAllValueGiven reports that all values are present.
                            if (SignInWindow._userdata != null && SignInWindow._userdata.IsAllValueGiven())
                            {
                                success = true;
                            }
                            else
                            {
                                success = false;
                            }
                        }
                        catch (Exception ex)
                        {
                            // When the window fails to build or show,
                            // DependencyChecker.CheckForVCRedistInstalled is asked for the
                            // installed and missing packages. If a package is missing, both lists
                            // are shown; otherwise the raw exception message is shown.
                            string Installed, Uninstalled;
                            if (!DependencyChecker.CheckForVCRedistInstalled(out Installed, out Uninstalled))
                            {
                                System.Windows.MessageBox.Show(String.Format("Following are the dependency packages information\n Installed:\n{0} \nUninstalled:\n{1}\nPlease install the packages mentioned in Uninstalled section and try again...", Installed, Uninstalled), "Missing Dependency Packages", MessageBoxButton.OK);
                            }
                            else
                            {
                                System.Windows.MessageBox.Show(ex.Message, "Missing Dependency Packages", MessageBoxButton.OK);
                            }
                            Log.Info("SimStore2020, Login window has failed to load!");
                            success = false;
                        }
                    });
                }
            }

            if (success)
            {
                Log.Info("SimStore2020, login success");

                // The event arguments carry isInProgress set to true together with the signed-in
                // name and email.
                if (SigingInProgress != null)
                {
                    SigningInProgressEvntArgs evt = new SigningInProgressEvntArgs();
                    evt.isInProgress = true;
                    evt.UserName = SignInWindow._userdata.name;
                    evt.EmailID = SignInWindow._userdata.email;

                    SigingInProgress(this, evt);
                }

                // Login's result is the subscription refresh's result, so a good sign-in with a
                // failed subscription still returns false while the new identity stays in
                // _loginData in memory.
                if (UpdateLoginInformationAndSubscription())
                {
                    return true;
                }
                else
                {
                    Log.Info("SimStore2020, Subscription failure");
                    return false;
                }
            }
            Log.Info("SimStore2020, login failure");
            // Reached when the window failed or gave incomplete data; the empty login overwrites
            // the stored one.
            _loginData = new LoginData();
            _loginDataManager.StoreDataToStorageFile(_loginData);
            return false;
        }

        /// <summary>
        /// Copies the identity from the sign-in window's static data into _loginData, then
        /// optionally refreshes the whitelist and subscription. Only after that does it persist the
        /// login, update the backup folder and reload content for the user. A failed subscription
        /// refresh returns false before anything is stored, and any exception is logged and returns
        /// false.
        /// </summary>
        public bool UpdateLoginInformationAndSubscription(bool updateSubscription=true)
        {
            try
            {
                // With debug configuration present no identity is copied and the current
                // _loginData is used as it stands.
                if (!IsUsingForbiddenDebugData)
                {
                    // this is to fix the issue - where login fails but display user name... it was throwning error out and subscription never refreshed
                    ReadAccessTokenAsJwt();

                    // ParseIdToken must run before GetUserIdentifier reads the user ID below.
                    _login.ParseIdToken(SignInWindow._userdata.expirationToken);
                    // defect fix - display user name in the profile widget else email address 
                    _loginData.UserDisplayName = ((SignInWindow._userdata.name != null) ? SignInWindow._userdata.name : SignInWindow._userdata.email);
                    _loginData.Email_ID = SignInWindow._userdata.email;
                    _loginData.UserID = _login.GetUserIdentifier();
                    // SignInName, like the display name, is the name when one exists and otherwise
                    // the email. GivenName and FamilyName fall back to the email only when the
                    // name is null, not when they are missing themselves.
                    _loginData.SignInName = ((SignInWindow._userdata.name != null) ? SignInWindow._userdata.name : SignInWindow._userdata.email);
                    _loginData.GivenName = ((SignInWindow._userdata.name != null) ? SignInWindow._userdata.given_name : SignInWindow._userdata.email);
                    _loginData.FamilyName = ((SignInWindow._userdata.name != null) ? SignInWindow._userdata.family_name : SignInWindow._userdata.email);
                    // The token from the window becomes the access token; ReadAccessTokenAsJwt has
                    // already taken its expiration from the same string.
                    _loginData.AccessToken = SignInWindow._userdata.expirationToken;

                    // SwitchLoginUser reuses a backup login without a window only when its
                    // NeedCredential is false.
                    _loginData.NeedCredential = false;
                }

                if (updateSubscription)
                {
                    try
                    {
                        // get scenario whitelist
                        var result = Task.Run(async () => await _api.GetScenarioWhitelist());
                        // The whitelist call is blocked on. A null result becomes an empty list
                        // and the shared API status is set back to OK, so a missing whitelist is
                        // not left recorded as an API error.
                        _LoginData.WhitelistScenarios = result.Result;
                        if (_LoginData.WhitelistScenarios == null)
                        {
                            _LoginData.WhitelistScenarios = new List<WhitelistScenario>();
                            _api.ApiException.StatusCode = APIException.APIStatusCodes.OK;
                        }
                    }
                    catch (Exception e)
                    {
                        // An exception also gives an empty whitelist, so license checks fall
                        // through to the free-scenario flag and the subscription.
                        _loginData.WhitelistScenarios = new List<WhitelistScenario>();
                        Log.Error("Exception in SimStore2020Manager:UpdateLoginInformationAndSubscription while getting whitelist scenarios", e.ToString());
                    }

                    // A failed subscription refresh ends the method without storing, so the new
                    // identity stays in memory only.
                    if (!UpdateSubscription())
                    {
                        return false;
                    }
                }
                // Storing happens in this order: current login, then its backup folder entry, then
                // the content for this user's ID.
                _loginDataManager.StoreDataToStorageFile(_loginData);
                _loginDataManager.BackupUsersToStorageUpdate(_loginData);
                _content.UpdateFromStorageFile(_loginData.UserID);
                return true;
            }
            catch (Exception e)
            {
                Log.Error("Exception in SimStore2020Manager:UpdateLoginInformationAndSubscription", e.ToString());
                return false;
            }
        }

        /// <summary>
        /// Takes only the expiration from the token. ReadJwtToken parses the JWT without checking
        /// its signature, and ValidTo, which is in UTC, is converted to local time. A missing or
        /// malformed token leaves TokenExpiration unchanged and the error is logged.
        /// </summary>
        private void ReadAccessTokenAsJwt()
        {
            // this is populate the user login information
            try
            {
                if (!String.IsNullOrEmpty(SignInWindow._userdata?.expirationToken)) 
                {
                    var tokenHandler = new JwtSecurityTokenHandler();
                    var jwtSecurityToken = tokenHandler.ReadJwtToken(SignInWindow._userdata.expirationToken);
                    if (jwtSecurityToken != null)
                    {
                        _loginData.TokenExpiration = jwtSecurityToken.ValidTo.ToLocalTime();
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error($"Exception in SimStore2020Manager:ReadAccessTokenAsJwt {e.ToString()}", e);
            }
        }

        /// <summary>
        /// Clears the current login and its backup file. When online, the API sign-out is started
        /// on a pool task and not awaited, so the catch sees only failures in starting it and the
        /// method continues at once. Offline, the sign-out is skipped and local state is cleared
        /// all the same.
        /// </summary>
        public bool Logout()
        {
            Log.Info("SimStore2020:Logout Begin");
            if (CheckForInternetConnection())
            {
                try
                {
                    Task.Run(async () => await _api.SignOut());
                }
                catch (Exception e)
                {
                    Log.Error($"Exception in SimStore2020Manager:Logout {e.ToString()}", e);
                    return false;
                }
            }
            // NeedCredential is set on the outgoing object before the blank login replaces it, and
            // DeleteUser removes the backup file that matches its email.
            _LoginData.NeedCredential = true;
            DeleteUser(_LoginData.Email_ID);
            _loginData = new LoginData();
            _loginDataManager.StoreDataToStorageFile(_loginData);
            Log.Info("SimStore2020:Logout End");
            return true;
        }


        /// <summary>
        /// Scans the backup folder, decrypts each file, and deletes the first one whose stored
        /// Email_ID equals userEmail exactly. Returns false when the folder is missing, empty or
        /// has no match. A file that fails to deserialize is compared as a new, empty LoginData.
        /// </summary>
        public bool DeleteUser(string userEmail)
        {
            var userFolder = LoginDataManager.BackupFolder;

            if (Directory.Exists(userFolder))
            {
                string[] userFiles = Directory.GetFiles(userFolder);

                if (userFiles.Length == 0)
                {
                    return false;
                }

                foreach (string userFile in userFiles)
                {
                    string json = CryptHelper.DecryptStorageFile(userFile);
                    LoginData userData = new LoginData();

                    try
                    {
                        userData = JsonConvert.DeserializeObject<LoginData>(json);
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "SimStore2020, unable to decrypt login data from storage");
                    }
                    
                    if (userData.Email_ID == userEmail)
                    {
                        File.Delete(userFile);
                        return true;
                    }
                }     
            }
            return false;
        }

        /// <summary>
        /// Second step of a switch, used after SwitchLoginUser returned the pending code. It shows
        /// the sign-in window through Login and, if that fails, restores and stores the user saved
        /// in _LastLoginData. Either way the snapshot is then cleared and both in-progress flags
        /// are reset.
        /// </summary>
        public int SwitchUserData()
        {
            int error = Constants.SWITCHUSER_LOGIN_FAIL;

            _isSwitchUserInProgress = true;
            // Login blocks until the window closes; IsSwitchingInProgress reads true meanwhile.
            if (this.Login())
            {
                _syncInProgress = false;

                error = Constants.SWITCHUSER_LOGIN_SUCCESS;

            }
            else
            {
                _syncInProgress = false;

                error = Constants.SWITCHUSER_LOGIN_FAIL;

                // The rollback assigns the snapshot object itself before _LastLoginData is
                // replaced below.
                _loginData = _LastLoginData;
                _loginDataManager.StoreDataToStorageFile(_loginData);
            }

            // GetPreviousUserDisplayName and GetPreviousSubscriptionDisplayText read this fresh
            // empty snapshot from here on.
            _LastLoginData = new LoginData();
            _lastLoginData.TokenExpiration = System.DateTime.Now;
            _isSwitchUserInProgress = false;

            return error;


        }

        // Switch login user from back up data. 
        // update login information and subscription, if token is expired 
        // ask for password and login again. 
        public async Task<int> SwitchLoginUser(LoginData loginUserData) 
        {
            // Tries to switch to a backup user without a window. Online, a backup with an access
            // token and NeedCredential false becomes the current login, and a successful
            // subscription refresh gives the success code; a failed refresh restores the previous
            // user. Without a usable token it returns the pending code, leaving _syncInProgress
            // set and the snapshot in _LastLoginData for SwitchUserData. Offline, the backup is
            // stored as the current login marked offline-but-signed-in. The method has no await,
            // so it completes on the calling thread.
            _syncInProgress = true;

            int error = Constants.SWITCHUSER_LOGIN_FAIL;

            if (CheckForInternetConnection()) 
            {
                // A copy of the current user is remembered so that a failed switch can roll back to
                // it; the sign-in that follows changes _loginData in place.
                _LastLoginData = _loginData.Copy();

                // if logged from another device with same login id, don't update the login information from backup.
                // this is in addition to device id check in backup function.
                if (loginUserData.UserID == null)
                {
                    // A backup without a user ID clears and stores an empty current login before
                    // the token check below.
                    _loginData = new LoginData();                   
                    _loginData.TokenExpiration = System.DateTime.MinValue;

                    _loginDataManager.StoreDataToStorageFile(_loginData);
                }

                if (!String.IsNullOrEmpty(loginUserData?.AccessToken) && !loginUserData.NeedCredential)
                {
                    // The backup object becomes _loginData directly, and the sync guard is cleared
                    // before UpdateSubscription runs.
                    _loginData = loginUserData;
                    _syncInProgress = false;

                    if (UpdateSubscription())
                    {
                        _loginDataManager.StoreDataToStorageFile(_loginData);
                        error = Constants.SWITCHUSER_LOGIN_SUCCESS;
                    }
                    else
                    {
                        _loginData = _LastLoginData;
                        _loginDataManager.StoreDataToStorageFile(_loginData);
                    }
                }
                else
                {
                    // Pending leaves _syncInProgress true, so Sync will not start until
                    // SwitchUserData clears it.
                    error = Constants.SWITCHUSER_LOGIN_PENDING;
                }
            }
            else
            {
                _syncInProgress = false;
                if (loginUserData.Email_ID != null)
                {
                    // Offline, the backup is marked offline-but-signed-in, written as the current
                    // login and read back, so _loginData holds what storage now returns. A backup
                    // with no email gives the failure code.
                    loginUserData.OfflineButSignedIn = true;
                    _loginDataManager.StoreDataToStorageFile(loginUserData);
                    _loginDataManager.UpdateFromStorageFile(ref _loginData);

                    // Only a reloaded login that IsLoggedIn accepts gives the offline success
                    // code; otherwise the failure code is returned.
                    if (_loginData.IsLoggedIn) 
                    {
                        return Constants.OFFLINE_SWITCHUSER_SUCCESS;
                    }
                }
            }
            
            return error;
        }

        /// <summary>
        /// Builds the list of backup users from the backup folder. Entries whose DeviceID differs
        /// from HardwareValues.getUuid are skipped, as are entries whose StorageTime is later than
        /// now. A device ID that cannot be read is compared as an empty string. When the folder is
        /// missing the list is empty, not null.
        /// </summary>
        public List<LoginData> GetBackupUserList()
        {
            var userFolder = LoginDataManager.BackupFolder;

            List<LoginData> ListOfLoginData = new List<LoginData>();

            if (Directory.Exists(userFolder))
            {
                foreach (string _scenFileName in Directory.GetFiles(userFolder))
                {
                    string json = CryptHelper.DecryptStorageFile(_scenFileName);

                    LoginData userData = new LoginData();

                    try
                    {
                        userData = JsonConvert.DeserializeObject<LoginData>(json);

                        string deviceID = "";
                        try
                        {
                            // The hardware ID is read again for every file.
                            deviceID = HardwareValues.getUuid();
                        }
                        catch (Exception e)
                        {
                            Log.Error(e, "Error getting uuid");
                        }
                        // check device id.
                        if (userData.DeviceID != deviceID)
                        {
                            Log.Info("Decrypted login data had wrong device ID");
                            Log.Info("Device ID is " + deviceID);
                            userData = new LoginData();
                            continue;
                        }
                        else if (userData.StorageTime > DateTime.Now)
                        {
                            Log.Info("Login data too old");
                            userData = new LoginData();
                            continue;
                        }
                    }
                    catch (Exception ex)
                    {
                        // After this log the empty LoginData assigned above is still added to the
                        // list.
                        Log.Error(ex, "SimStore2020, unable to decrypt login data from storage");
                    }
                    ListOfLoginData.Add(userData);                  
                }
            }
            return ListOfLoginData;
        }

        /// <summary>
        /// Offline lookup: returns the path of the first backup file whose stored UserID equals
        /// that of switchUserLoginData, or null when the folder is missing, empty or has no match.
        /// </summary>
        public string getOfflineUserStoredFile(LoginData switchUserLoginData)
        {
            // offline mode - check for the backup user list and return login info for selected user. 

            var userFolder = LoginDataManager.BackupFolder;

            if (Directory.Exists(userFolder))
            {
                string[] userFiles = Directory.GetFiles(userFolder);

                if (userFiles.Length == 0)
                {
                    return null;
                }

                foreach (string userFile in userFiles)
                {
                    string json = CryptHelper.DecryptStorageFile(userFile);
                    LoginData userData = new LoginData();

                    try
                    {
                        userData = JsonConvert.DeserializeObject<LoginData>(json);
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "SimStore2020, unable to decrypt login data from storage");
                    }

                    if (userData.UserID == switchUserLoginData.UserID)
                    {
                        return userFile;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Removes the current user's scenario files for each cached collection and updates the
        /// backup entry with the second argument set. It then stores an empty login, keeps it as
        /// current and clears the content cache. An exception stops the remaining steps and is only
        /// logged.
        /// </summary>
        private void DeleteLocalContent()
        {
            try
            {
                if (!String.IsNullOrEmpty(_loginData?.UserID) && GetCollections().Collections != null)
                {
                    foreach (var collection in GetCollections().Collections)
                    {
                        _content.DeleteCollectionScenarios(_loginData.UserID, collection);
                    }
                }
                _loginDataManager.BackupUsersToStorageUpdate(_loginData, true);
                _loginData = new LoginData();
                _loginDataManager.StoreDataToStorageFile(_loginData);
                _content.Clear();
            }
            catch (Exception e)
            {
                Log.Error($"Exception in SimStore2020Manager:deleteLocalContent {e.ToString()}", e);
            }
        }

        /// <summary>
        /// Reloads the stored login, then lets the subscription refresh decide. A NotFound status
        /// left on the shared API object by an earlier call ends the check at once. On success the
        /// login and its backup are stored, and an offline-but-signed-in login is read back and
        /// must still pass IsLoggedIn. On failure, an AutoSignOut login is logged out and the user
        /// is asked to sign in again. A login that is neither offline-signed-in nor auto-signed-out
        /// loses its local content, while an offline-signed-in one returns false with its content
        /// kept.
        /// </summary>
        public bool EnsureLoggedIn()
        {
            Log.Info("SimStore2020, ensure logged in");
            bool loggedIn = false;
            
            _loginDataManager.UpdateFromStorageFile(ref _loginData);

            if (_api.ApiException.StatusCode == APIException.APIStatusCodes.NotFound)
            {
                return false;
            }
            
            if (UpdateSubscription())
            {
                loggedIn = true;
                
                // UpdateSubscription returns true for an offline-signed-in login even when the API
                // status is not OK, so IsLoggedIn on the reloaded data decides here.
                if (_loginData.OfflineButSignedIn)
                {
                    _loginDataManager.StoreDataToStorageFile(_loginData);
                    _loginDataManager.BackupUsersToStorageUpdate(_loginData);
                    _loginDataManager.UpdateFromStorageFile(ref _loginData);
                    if (!_loginData.IsLoggedIn)
                    {
                        loggedIn = false;
                    }
                }
                else
                {
                    _loginDataManager.StoreDataToStorageFile(_loginData);
                    _loginDataManager.BackupUsersToStorageUpdate(_loginData);
                }
            }
            else
            {
                if (_loginData.AutoSignOut)
                {
                    Log.Info("AutoSignOut");
                    Logout();

                    // The question opens on the default desktop with Yes preselected; answering
                    // Yes opens the sign-in window through Login.
                    if (System.Windows.MessageBox.Show(Properties.Resources.UserOffline, Properties.Resources.UserOfflineTitle, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes, MessageBoxOptions.DefaultDesktopOnly) == MessageBoxResult.Yes)
                    {
                        if (Login())
                        {
                            Log.Info("User has successfully logged in back after being Automatically Signed out");
                            loggedIn = true;
                        }
                        else
                        {
                            Log.Info("Login failed after being Automatically Signed out");
                            loggedIn = false;
                        }

                    }
                    else
                    {
                        loggedIn = false;
                    }

                }
                else if (!_loginData.OfflineButSignedIn)
                {
                    loggedIn = false;
                    // if not offline but at same time not logged in,
                    // delete the stored license and content.
                    DeleteLocalContent();
                }
            }

            return loggedIn;
        }

        public bool IsLoggedIn
        {
            get => _loginData.IsLoggedIn;
        }

        /// <summary>
        /// Gives DateTime.MinValue when no login object exists.
        /// </summary>
        public DateTime LastSynched
        {
            get
            {
                if (_loginData != null)
                {
                    return _loginData.SyncTime;
                }
                else
                {
                    return DateTime.MinValue;
                }
            }
        }

        /// <summary>
        /// Grants access in this order. First comes a whitelist entry whose scenarioId matches the
        /// scenario's parentId and whose validTo is DateTime.MinValue, which is accepted at any
        /// date, or still in the future. Then comes the freeScenario flag, and then a signed-in
        /// user with a valid subscription. Whitelisted and free scenarios pass even when nobody is
        /// signed in.
        /// </summary>
        public bool IsLicenseValidForScenario(ScenarioSimplified scenario)
        {
            // CHECK WHITELIST
            bool isInWhitelist = false;

            if (_LoginData.WhitelistScenarios != null)
            {
                WhitelistScenario matchingScenarioWhitelist = _LoginData.WhitelistScenarios.Find(item => item.scenarioId == scenario.parentId);
                if (matchingScenarioWhitelist != null)
                {
                    // CompareTo gives 0 only for an exact DateTime.MinValue; any other validTo
                    // counts only while now is earlier than it.
                    if (DateTime.MinValue.CompareTo(matchingScenarioWhitelist.validTo) == 0 || DateTime.Now.CompareTo(matchingScenarioWhitelist.validTo) < 0)
                    {
                        isInWhitelist = true;
                    }
                }

                if (isInWhitelist)
                {
                    return true;
                }
            }

            // CHECK FREEE SCENARIO FLAG
            if (scenario.freeScenario == true)
            {
                return true;
            }

            if (!IsLoggedIn)
            {
                return false;
            }

            if (!IsSubscriptionValid())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks a file on disk: the user must be signed in, the path must map to a known
        /// scenario, and the scenario must be licensed. The scenario's file is then compared with
        /// its catalogue entries. IsLoggedIn is required here even for whitelisted or free
        /// scenarios.
        /// </summary>
        public bool IsLicenseValid(string file)
        {
            if (!IsLoggedIn)
            {
                return false;
            }
            
            ScenarioSimplified scenario = FindScenarioByPath(file);

            if (scenario == null)
            {
                return false;
            }

            if (!IsLicenseValidForScenario(scenario))
            {
                return false;
            }

            // Size and checksum are taken from the scenario's file as FindScenarioFile locates it,
            // not necessarily from the file argument; FileInfo.Length throws if that file does not
            // exist.
            string filePath = FindScenarioFile(scenario);
            
            long fileSize = new FileInfo(filePath).Length;

            foreach (ScenarioFile scenFile in scenario.scenarioFiles)
            {
                // Only entries whose title equals this path are checked. A zero filesize or an
                // empty checksum skips that comparison, and when no entry matches the file passes.
                if (scenFile.title == filePath)
                {
                    if (scenFile.filesize != 0 && scenFile.filesize != fileSize)
                    {
                        return false;
                    }
                    
                    // GetMD5's result is compared with the stored checksum ignoring case, so a
                    // checksum stored in different letter case still matches.
                    if (!String.IsNullOrEmpty(scenFile.checksum) && !ContentManager.GetMD5(filePath).Equals(scenFile.checksum, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        public string GetUserDisplayName()
        {
            return _loginData.UserDisplayName;
        }

        public string GetPreviousUserDisplayName()
        {
            return _lastLoginData.UserDisplayName;
        }

        /// <summary>
        /// Same formatting as GetSubscriptionDisplayText, applied to the previous user's snapshot.
        /// </summary>
        public string GetPreviousSubscriptionDisplayText()
        {

            if(_lastLoginData.Subscription !=null)
            {
                if (_lastLoginData.Subscription.SubscriptionSize == SubscriptionSize.Forever)
                {
                    return Properties.Resources.SubscriptionText_Forever;

                }
                else
                {
                    return _lastLoginData.Subscription.ExpirationDate.ToShortDateString();
                }

            }

            return null;
        }

        public string GetUserEmailAddress()
        {
            return _loginData.Email_ID;
        }

        /// <summary>
        /// A Forever subscription shows the localized resource text, and any other subscription
        /// shows its expiration date in the current culture's short date format. Null when there is
        /// no subscription.
        /// </summary>
        public string GetSubscriptionDisplayText()
        {
            if (_loginData.Subscription != null)
            {
                if (_loginData.Subscription.SubscriptionSize == SubscriptionSize.Forever)
                {
                    return Properties.Resources.SubscriptionText_Forever;
                }
                else
                {
                    return _loginData.Subscription.ExpirationDate.ToShortDateString();
                }
            }
            return null;
        }
        
        /// <summary>
        /// Whole days until the subscription expires, rounded to the nearest day and negative once
        /// expired, with the ss2020LocalDateTime setting replacing the current time. Example: an
        /// expiration 10.6 days ahead gives 11, and one 2.4 days past gives -2. A date setting that
        /// fails to parse is logged and gives null.
        /// </summary>
        public int? GetSubscriptionRemainingDays()
        {
            try
            {
                if (_loginData.Subscription == null)
                {
                    return null;
                }

                DateTime currentDateTime = DateTime.Now;
                if (!String.IsNullOrEmpty(ConfigurationManager.AppSettings.Get("ss2020LocalDateTime")))
                {
                    currentDateTime = DateTime.Parse(ConfigurationManager.AppSettings.Get("ss2020LocalDateTime"));
                }

                DateTime subscriptionExpirationDate = _loginData.Subscription.ExpirationDate;

                return (int)Math.Round((subscriptionExpirationDate-currentDateTime).TotalDays);

            }
            catch (Exception e)
            {
                Log.Error(e.ToString());
                return null;
            }
        }
    
        /// <summary>
        /// Returns how many days user can use offline
        /// If online scenarios sync uses _loginData.OfflineGrace instead
        /// </summary>
        /// <returns></returns>
        public long? GetOfflineRemainingDays()
        {
            // Only offline-signed-in logins get a count; online ones give null, which Sync and
            // IsSubscriptionValid take as not offline.
            if (_loginData.OfflineButSignedIn)
            {
                DateTime currentDateTime = DateTime.Now;
                if (!String.IsNullOrEmpty(ConfigurationManager.AppSettings.Get("ss2020LocalDateTime")))
                {
                    currentDateTime = DateTime.Parse(ConfigurationManager.AppSettings.Get("ss2020LocalDateTime"));
                }

                // Grace length and elapsed time are both measured from LastSynched and rounded
                // separately. Example: a grace end 14 days after the last sync, with now 3.6 days
                // after it, gives 14 - 4 = 10 days left. The result can go negative once the grace
                // date has passed.
                long OfflineButSignedIn_DateDifference = (long)Math.Round((_LoginData.Subscription.OfflineGraceExpirationDate - LastSynched).TotalDays);
                long expirationDate_DateDifference = (long)Math.Round((currentDateTime - LastSynched).TotalDays);

                return OfflineButSignedIn_DateDifference - expirationDate_DateDifference;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Valid means signed in, not past the offline grace period, and accepted by
        /// Subscription.IsValid at the current or overridden time. Zero offline days left still
        /// counts as valid here, while CheckNagWindows treats zero as over.
        /// </summary>
        public bool IsSubscriptionValid()
        {
            DateTime currentDateTime = DateTime.Now;
            if (!String.IsNullOrEmpty(ConfigurationManager.AppSettings.Get("ss2020LocalDateTime")))
            {
                currentDateTime = DateTime.Parse(ConfigurationManager.AppSettings.Get("ss2020LocalDateTime"));
            }

            //check if we have not synched for too long
            if (!IsLoggedIn)
            {
                return false;
            }

            long? remainingOfflineDays = GetOfflineRemainingDays(); 
            if (remainingOfflineDays != null && GetOfflineRemainingDays() < 0)
            {
                return false;
            }

            return _loginData.Subscription.IsValid(currentDateTime);
        }

        public CollectionsSimplified GetCollections()
        {
           return _content.Collections;
        }

        /// <summary>
        /// Refreshes _loginData.Subscription and reports whether the user may stay signed in. The
        /// ss2020IsOffline setting "true" forces offline mode and false, and a test login from
        /// configuration gets a fixed subscription and true. Otherwise the API result is fetched
        /// with the call blocked on, and CheckForAPIStatus classifies the status. An OK status
        /// gives true, and a non-OK status while offline-signed-in also gives true and keeps the
        /// cached subscription. AutoSignOut, any other status, a null result or an exception give
        /// false.
        /// </summary>
        protected bool UpdateSubscription()
        {
            bool shouldBeLoggedOut = false;
            
            Log.Info("SimStore2020, update subscription");

            // if testing for some reason
            if (!String.IsNullOrEmpty(ConfigurationManager.AppSettings.Get("ss2020IsOffline"))
                && ConfigurationManager.AppSettings.Get("ss2020IsOffline") == "true")
            {
                // CheckForAPIStatus reads the same setting, marks the login offline-signed-in and
                // sets the status to OK before false is returned.
                CheckForAPIStatus();
                return false;
            }

            if (!String.IsNullOrEmpty(ConfigurationManager.AppSettings.Get("ss2020TestLoginData")))
            {
                // The test subscription runs 90 days from now, with a 90-day offline grace, and
                // replaces any subscription already held.
                _loginData.Subscription = new Subscription()
                {
                    ExpirationDate = DateTime.Now + new TimeSpan(90, 0, 0, 0),
                    IsExpired = false,
                    IsTrial = false,
                    OfflineGraceDays = 90,
                    OfflineGraceExpirationDate = DateTime.Now + new TimeSpan(90, 0, 0, 0),
                    RenewsAutomatically = true,
                    SubscriptionLevel = SubScriptionLevel.Professional,
                    SubscriptionSize = SubscriptionSize.Medium,
                    TrialExpirationDate = DateTime.Now

                };
                return true;
            }

            try
            {
                var result = Task.Run(async () => await _api.GetSubscription()).Result;

                // The status is classified before the null check, so the offline and auto-sign-out
                // flags change even when no subscription came back.
                CheckForAPIStatus();

                if (result == null)
                {
                    return false;
                }

                // An offline-signed-in login keeps its cached subscription, so the API answer does
                // not replace the grace dates that GetOfflineRemainingDays reads.
                if (!_loginData.OfflineButSignedIn)
                {
                    _loginData.Subscription = result;
                }

                // Leaves a non-null subscription for later readers such as IsSubscriptionValid.
                if (_loginData.Subscription == null)
                {
                    _loginData.Subscription = new Subscription();

                }      
                if(_api.ApiException.StatusCode == APIException.APIStatusCodes.OK)
                {
                    return true;
                }
                else if (_loginData.OfflineButSignedIn)
                {
                    shouldBeLoggedOut = true;
                }
                else if (_loginData.AutoSignOut)
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to retrieve SimStore2020 subscription");
                if (_loginData.Subscription == null)
                {
                    _loginData.Subscription = new Subscription();
                }
            }
            
            return shouldBeLoggedOut;
        }

        /// <summary>
        /// Turns the status code left on _api.ApiException into the login's offline and
        /// auto-sign-out flags. Forbidden, NotFound and the unknown code 0 end offline mode, a
        /// connection failure starts it, and OK clears both flags. Other codes leave the flags as
        /// they are. The ss2020IsOffline setting overrides all of this and sets the status to OK.
        /// </summary>
        private void CheckForAPIStatus()
        {
            Log.Info("SimStore2020: CheckForAPIStatus begin");

            if (!String.IsNullOrEmpty(ConfigurationManager.AppSettings.Get("ss2020IsOffline")))
            {
                _loginData.OfflineButSignedIn = ConfigurationManager.AppSettings.Get("ss2020IsOffline") == "true";
                
                _api.ApiException.StatusCode = APIException.APIStatusCodes.OK;
                return;
            }

            APIException ex = null;
            try
            {
                ex = _api.ApiException;
                if (ex.StatusCode == APIException.APIStatusCodes.Forbidden ||
                          ex.StatusCode == APIException.APIStatusCodes.NotFound ||
                          ex.StatusCode == 0 //unknown
                    )
                {
                    _loginData.OfflineButSignedIn = false;
                }
                else if (ex.StatusCode == APIException.APIStatusCodes.ConnectionFailure)
                {
                    _loginData.OfflineButSignedIn = true;
                }
                else if (ex.StatusCode == APIException.APIStatusCodes.AcquireNewTokenFailure)
                {
                    // A failed token renewal is judged by loading a public web page without a
                    // token. No content keeps the user offline-signed-in; content marks the login
                    // for automatic sign-out. The status is saved and put back around the probe,
                    // so later checks still see the token failure.
                    APIException.APIStatusCodes exceptionCode = ex.StatusCode;
                    var googleResult = _api.GetHttpContentWithoutToken("https://www.google.com", false).Result;
                    ex.StatusCode = exceptionCode;
                    if (string.IsNullOrEmpty(googleResult))
                    {
                        Log.Info("Failed to aquire new token, but was not online");
                        _loginData.OfflineButSignedIn = true;
                    }
                    else
                    {
                        Log.Info("Failed to aquire new token");
                        _loginData.AutoSignOut = true;
                    }
                }
                else if (ex.StatusCode == APIException.APIStatusCodes.OK)
                {
                    _loginData.OfflineButSignedIn = false;
                    _loginData.AutoSignOut = false;
                }
            }
            catch (Exception e)
            {
                Log.Error($"Exception in SimStore2020:CheckForAPIStatus, details {e.ToString()}", e);
            }
            Log.Info("SimStore2020: CheckForAPIStatus end");
        }

        /// <summary>
        /// Synchronizes content unless a sync or switch is already running. A failed login check
        /// returns an error result and, once the offline grace is used up, deletes the user's local
        /// scenarios. An offline-signed-in user gets the locally stored content reloaded and no
        /// server sync. Online, ContentManager.Sync runs with the call blocked on, then the stored
        /// login is reloaded, stamped with the sync time, stored and written to the backup. Once
        /// the guard is taken every return path clears _syncInProgress, and an exception gives a
        /// failed-collection error result.
        /// </summary>
        public SyncResult Sync(Action<SyncProgress> progressCallback)
        {
            try
            {
                Log.Info("SimStore2020, sync");
                if (_syncInProgress)
                {
                    Log.Info("Sync already in progress");
                    return new SyncResult();
                }
                _syncInProgress = true;
                if (!EnsureLoggedIn())
                {
                    SyncResult syncRes = new SyncResult();
                    syncRes.UpdatesFound = true;
                    syncRes.Errors.Add(new SyncError(SyncErrorID.Not_Logged_In));
                    _syncInProgress = false;
                    // A count below zero deletes every cached collection's scenarios for this user
                    // while the login record stays.
                    long? remainingOfflineDays = GetOfflineRemainingDays();
                    if (remainingOfflineDays != null && remainingOfflineDays < 0)
                    {
                        Log.Info("SimStore2020, no more remaining offline days");


                        if (!String.IsNullOrEmpty(_loginData?.UserID) && GetCollections().Collections != null)
                        {
                            foreach (var _collection in GetCollections().Collections)
                            {
                                _content.DeleteCollectionScenarios(_loginData.UserID, _collection);
                            } 
                        }
                    }
                    return syncRes;
                }
                // A non-null count means the login is offline-signed-in, so content comes from
                // local storage only.
                if (GetOfflineRemainingDays() != null)
                {
                    if (!String.IsNullOrEmpty(_loginData.UserID))
                    {
                        _content.UpdateFromStorageFile(_loginData.UserID);
                    }
                    _syncInProgress = false;

                    return new SyncResult() { UpdatesFound = false };
                }    
                var result = _content.Sync(progressCallback, _api, _loginData.UserID).Result;
                _syncInProgress = false;
                // The stored login is read back before the sync time is stamped, so the time is
                // written onto what storage holds after the content sync rather than onto the
                // in-memory object.
                _loginDataManager.UpdateFromStorageFile(ref _loginData);
                _loginData.SyncTime = DateTime.Now;
                _loginDataManager.StoreDataToStorageFile(_loginData);
                // This backup update passes false and true for its two optional arguments, unlike
                // the other calls in this class.
                _loginDataManager.BackupUsersToStorageUpdate(_LoginData, false, true);
                return result;

            }
            catch (Exception e)
            {
                Log.Error(e, "SimStore2020, sync exception");
                _syncInProgress = false;
                SyncResult failedResult = new SyncResult();
                failedResult.UpdatesFound = true;
                failedResult.Errors.Add(new SyncError(SyncErrorID.Failed_to_sync_collection));
                return failedResult;
            }
        }

        public string GetUserID()
        {
            return _loginData.UserID;
        }

        /// <summary>
        /// Null when there is no subscription.
        /// </summary>
        public string GetOrganzationID()
        {
            if (_loginData.Subscription == null)
            {
                return null;
            }
            return _loginData.Subscription.OrganizationId;
        }

        /// <summary>
        /// Path and ID lookups go through the content manager, scoped to the current UserID.
        /// </summary>
        public ScenarioSimplified FindScenarioByPath(string path)
        {
            return _content.FindScenarioByPath(GetUserID(), path);
        }

        public ScenarioSimplified FindScenarioByID(string id)
        {
            return _content.FindScenarioByID(GetUserID(), id);
        }

        public string FindScenarioFile(ScenarioSimplified scenario)
        {
            return _content.FindScenarioFile(scenario);
        }
        /// <summary>
        /// Returns the patient ID that the content manager links to a file path;
        /// GetForcedScenarioFiles uses it for .patientcase files.
        /// </summary>
        public string FindPatientByFile(string v)
        {
            return _content.FindPatientIDByFile(v);
        }

        public string GetScenarioFile(ScenarioSimplified scenario, ScenarioFile file)
        {
            return _content.GetScenarioFile(scenario, file.title);
        }

        public string GetScenarioFolder(ScenarioSimplified scenario)
        {
            return _content.GetScenarioFolder(scenario);
        }

        /// <summary>
        /// True when configuration points the store at debug data: an ss2020LocalDateTime earlier
        /// than now or, without that setting, any of the three URL overrides. A local date-time
        /// later than now gives false even when URL overrides are set. The constructor ends the
        /// process outside a debugger when this is true, and UpdateLoginInformationAndSubscription
        /// then skips copying the identity.
        /// </summary>
        public bool IsUsingForbiddenDebugData
        {
            get
            {     
                
                if (!String.IsNullOrEmpty(ConfigurationManager.AppSettings.Get("ss2020LocalDateTime")))
                {
                    return (DateTime.Parse(ConfigurationManager.AppSettings.Get("ss2020LocalDateTime")) < DateTime.Now);
                }

                return !String.IsNullOrEmpty(ConfigurationManager.AppSettings.Get("ss2020baseURL"))
                    || !String.IsNullOrEmpty(ConfigurationManager.AppSettings.Get("ss2020CollectionsURL"))
                    || !String.IsNullOrEmpty(ConfigurationManager.AppSettings.Get("ss2020SubscriptionURL"));
            }
        }

        /// <summary>
        /// Decides on at most one offline window and, only if none was shown, at most one
        /// subscription window, each posted to the UI dispatcher to open later. The nag counters
        /// live in persisted application settings and are reset to -1 once their condition no
        /// longer holds.
        /// </summary>
        public void CheckNagWindows(Action<Action<int>,Action> callback)
        {
            bool anyNagShown = false;

            long? remainingOfflineDays = GetOfflineRemainingDays();
            if (remainingOfflineDays != null && GetOfflineRemainingDays() <= 0)
            {
                // Trace with the offline grace used up: a counter of -1 becomes 3, then 2 after
                // the decrement, and the window opens. Later calls take it to 1, 0 and -1, showing
                // the window each time, and -1 resets to 3 again, so the window opens on every
                // call while the grace stays used up.
                if (SimStore.Properties.Settings.Default.nagOfflineTooLongCounter < 0)
                {
                    SimStore.Properties.Settings.Default.nagOfflineTooLongCounter = 3;
                }

                if (SimStore.Properties.Settings.Default.nagOfflineTooLongCounter >= 0)
                {
                    SimStore.Properties.Settings.Default.nagOfflineTooLongCounter -= 1;
                    SimStore.Properties.Settings.Default.Save();
                    anyNagShown = true;
                    // BeginInvoke returns at once; the window is built later on the UI thread with
                    // the callback the caller supplied.
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
                    {
                        var window = new UserInterface.OfflineTooLongWindow(callback);
                        window.Show();
                    }));

                }

            }
            else if (
                (remainingOfflineDays != null
                && GetOfflineRemainingDays() > 0
                && (GetOfflineRemainingDays() <= 10
                || GetOfflineRemainingDays() == 20
                || GetOfflineRemainingDays() == 30
                || GetOfflineRemainingDays() == 60)))
            {
                // Reminder days are any count from 1 to 10 and exactly 20, 30 or 60; other counts
                // show nothing. The number shown is the first reading, held in
                // remainingOfflineDays.
                anyNagShown = true;
                System.Windows.Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    var window = new UserInterface.SubscriptionReminder(callback, remainingOfflineDays.ToString(), Constants.OFFLINE_NAG);
                    window.Show();
                }));
            }

            else if (SimStore.Properties.Settings.Default.nagOfflineTooLongCounter >= 0)
            {
                //for the case when user manually launches the app after offline, so they are no longer offline, but we would keep dialog in the queue
                SimStore.Properties.Settings.Default.nagOfflineTooLongCounter = -1;
                // Neither offline condition holds, so the offline-too-long counter is set to -1
                // and saved.
                SimStore.Properties.Settings.Default.Save();
            }

            //if there's even an offline reminder, that's enough and there's no need to display far too many, if we are too often offline
            if (!anyNagShown)
            {
                //check for expired subscription
                int? remainingSubscriptionDays = GetSubscriptionRemainingDays();
                // The ended window needs both a day count of zero or less and IsSubscriptionValid
                // false. It uses the same counter cycle as the offline window, so it opens on
                // every call while that holds.
                if (remainingSubscriptionDays != null && GetSubscriptionRemainingDays() <= 0 && !IsSubscriptionValid())
                {
                    if (SimStore.Properties.Settings.Default.nagSubscriptionEndedCounter < 0)
                    {
                        SimStore.Properties.Settings.Default.nagSubscriptionEndedCounter = 3;
                    }

                    if (SimStore.Properties.Settings.Default.nagSubscriptionEndedCounter >= 0)
                    {
                        SimStore.Properties.Settings.Default.nagSubscriptionEndedCounter -= 1;
                        SimStore.Properties.Settings.Default.Save();
                        // SubscriptionEndedWindow takes no callback, unlike the reminder windows.
                        System.Windows.Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
                        {
                            var window = new UserInterface.SubscriptionEndedWindow();
                            window.Show();
                        }));
                    }
                }
                else if (
                        (remainingSubscriptionDays != null
                        && GetSubscriptionRemainingDays() >= 0
                        && IsSubscriptionValid()
                        && (GetSubscriptionRemainingDays() <= 10
                            || GetSubscriptionRemainingDays() == 20
                            || GetSubscriptionRemainingDays() == 30
                            || GetSubscriptionRemainingDays() == 60)))
                {
                    // Reminder for a valid subscription with 0 to 10 days left, or exactly 20, 30
                    // or 60; it shows the value held in remainingSubscriptionDays.
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
                    {
                        var window = new UserInterface.SubscriptionReminder(callback, remainingSubscriptionDays.ToString(), Constants.SUBSCRIPTION_NAG);
                        window.Show();
                    }));
                }

                else if (SimStore.Properties.Settings.Default.nagSubscriptionEndedCounter >= 0)
                {
                    //for the case when user manually launches the app after offline, so they are no longer offline, but we would keep dialog in the queue
                    SimStore.Properties.Settings.Default.nagSubscriptionEndedCounter = -1;
                    // Resets and saves the subscription-ended counter when no subscription window
                    // applies.
                    SimStore.Properties.Settings.Default.Save();
                }
            }
        }
    }
}
