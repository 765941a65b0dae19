using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Sockets;
using SimStore.SimStore2020;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SimStore.Tests
{
    /// <summary>
    /// One temporary world for all tests: its own folders, settings and content server. The
    /// settings are written once, before anything reads them (Mono reads the file only once).
    /// </summary>
    internal static class TestEnv
    {
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "SimStoreTests-" + Guid.NewGuid().ToString("N"));
        public static string ServerData => Path.Combine(Root, "server");
        public static string AccountsFile => Path.Combine(Root, "accounts.json");
        public static string BackupFolder => Path.Combine(Root, "config", "Example Vendor", "SimStore2020", "SimStoreUserBackup");
        private static bool started;

        public static SimStore2020Manager Manager
        {
            get
            {
                Init();
                return SimStore2020Manager.Get();
            }
        }

        public static void Init()
        {
            if (started)
            {
                return;
            }
            started = true;
            Directory.CreateDirectory(Path.Combine(ServerData, "files"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "config"));

            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            string baseUrl = "http://127.0.0.1:" + port + "/";

            var config = ConfigurationManager.OpenMappedExeConfiguration(
                new ExeConfigurationFileMap { ExeConfigFilename = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile },
                ConfigurationUserLevel.None);
            void Set(string key, string value)
            {
                config.AppSettings.Settings.Remove(key);
                config.AppSettings.Settings.Add(key, value);
            }
            Set("simboxDataFolder", Path.Combine(Root, "store"));
            Set("ss2020ContentFolder", Path.Combine(Root, "content"));
            Set("signInAccountsFile", AccountsFile);
            Set("ss2020baseURL", baseUrl);
            Set("ss2020CollectionsURL", baseUrl + "collections");
            Set("ss2020SubscriptionURL", baseUrl + "subscription");
            config.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection("appSettings");

            new SimStore.Stubs.ContentServer(port, ServerData).Start();
        }

        /// <summary>
        /// A signed-in user with a token valid for a day, stored as the program stores it.
        /// </summary>
        public static LoginData User(string id, string email)
        {
            return new LoginData
            {
                UserID = id,
                Email_ID = email,
                SignInName = email,
                UserDisplayName = "User " + id,
                AccessToken = "token-" + id,
                TokenExpiration = DateTime.Now.AddDays(1),
                Subscription = new Subscription { ExpirationDate = DateTime.Now.AddDays(30), OfflineGraceExpirationDate = DateTime.Now.AddDays(30) },
                WhitelistScenarios = new System.Collections.Generic.List<WhitelistScenario>()
            };
        }
    }
}
