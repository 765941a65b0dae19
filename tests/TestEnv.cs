/*
 * Builds one shared test world on first use: it deletes any earlier tree under Root, creates the
 * server's files folder, points XDG_CONFIG_HOME below Root, and starts a content server on port
 * 18733 that serves ServerData. The assembly attribute turns off parallel test runs, so tests
 * never race over these folders or the static started flag. Manager calls Init before returning
 * the manager.
 */
using System;
using System.IO;
using SimStore.SimStore2020;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SimStore.Tests
{
    /// <summary>
    /// One temporary world for all tests: its own folders and the content server stand-in that
    /// App.config points the settings at.
    /// </summary>
    internal static class TestEnv
    {
        public const string Root = "/tmp/SimStoreTests";
        public static string ServerData => Path.Combine(Root, "server");
        public static string AccountsFile => Path.Combine(Root, "accounts.json");
        /// <summary>
        /// The backup folder lies under the config folder that Init sets as XDG_CONFIG_HOME.
        /// </summary>
        public static string BackupFolder => Path.Combine(Root, "config", "Example Vendor", "SimStore2020", "SimStoreUserBackup");
        /// <summary>
        /// Set on the first Init so later calls return at once; this relies on tests not running in
        /// parallel.
        /// </summary>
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
            // Removing leftovers from an earlier run makes every run start from empty folders.
            if (Directory.Exists(Root))
            {
                Directory.Delete(Root, true);
            }
            Directory.CreateDirectory(Path.Combine(ServerData, "files"));
            // Init runs before the manager is fetched, so lookups that honour XDG_CONFIG_HOME
            // resolve under Root.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "config"));
            new SimStore.Stubs.ContentServer(18733, ServerData).Start();
        }

        /// <summary>
        /// A signed-in user with a token valid for a day, stored as the program stores it.
        /// </summary>
        public static LoginData User(string id, string email)
        {
            // The token expires one day from now and the subscription and offline grace 30 days
            // from now; the whitelist starts empty, not null.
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
