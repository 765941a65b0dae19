/*
 * Tests how content sync fetches the scenario files listed by a local content server, rejects a
 * file whose checksum does not match, gives up without an access token, and handles a refused
 * subscription. Each sync test first calls Serve, which writes the file and a one-collection
 * catalogue into the folder the server reads, then runs Sync and checks the result, the stored
 * file and the manager's API state. The manager comes from TestEnv and is shared by all tests,
 * which run one at a time.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using SimStore.SimStore2020;
using Xunit;

namespace SimStore.Tests
{
    public class Sync2020Tests
    {
        /// <summary>
        /// Reading TestEnv.Manager runs TestEnv.Init first, so folders and the server exist before
        /// the manager is fetched.
        /// </summary>
        private readonly SimStore2020Manager manager = TestEnv.Manager;
        private readonly ContentManager content = new ContentManager();

        public Sync2020Tests()
        {
            // xUnit builds a new instance for every test, so each test starts signed in as
            // uid-sync, even after a test has replaced the login data.
            manager._LoginData = TestEnv.User("uid-sync", "sync@x.test");
        }

        private static void Serve(string title, byte[] data, string checksum)
        {
            File.WriteAllBytes(Path.Combine(TestEnv.ServerData, "files", title), data);
            // Each call overwrites collections.json, so the server lists only the latest file; the
            // scenario id is "s-" plus the title, which the tests pass to FindScenarioByID.
            File.WriteAllText(Path.Combine(TestEnv.ServerData, "collections.json"),
                "{\"collections\":[{\"_id\":\"c1\",\"name\":\"Basic\",\"scenarios\":[{\"_id\":\"s-" + title + "\",\"parentId\":\"p1\",\"name\":{\"en\":\"Case\"}," +
                "\"scenarioFiles\":[{\"title\":\"" + title + "\",\"filesize\":" + data.Length + ",\"checksum\":\"" + checksum + "\",\"url\":\"files/" + title + "\"}]}]}]}");
        }

        private static string MD5Of(byte[] data)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                // Each hash byte becomes two lowercase hex digits, so the 16-byte MD5 gives a
                // 32-character string.
                return string.Concat(md5.ComputeHash(data).Select(b => b.ToString("x2")));
            }
        }

        [Fact]
        public void SyncFetchesTheCollectionsFilesAndSkipsThemTheSecondTime()
        {
            // 'x' is ASCII, so this is 300000 bytes of UTF-8.
            byte[] data = Encoding.UTF8.GetBytes(new string('x', 300000));
            Serve("Chest.scx", data, MD5Of(data));
            var progress = new List<int>();

            // The callback records every progress value; .Result blocks until the sync task
            // finishes.
            SyncResult result = content.Sync(p => progress.Add(p.TotalProgressPercent), manager.API, "uid-sync").Result;

            Assert.True(result.Success);
            Assert.True(result.UpdatesFound);
            string file = content.FindScenarioFile(content.FindScenarioByID("uid-sync", "s-Chest.scx"));
            Assert.Equal(data, File.ReadAllBytes(file));
            Assert.Equal(100, progress.Last());
            // A list that equals its sorted copy never goes down, so progress is non-decreasing.
            Assert.Equal(progress.OrderBy(p => p), progress);

            // A fresh ContentManager loading the user's storage file shows that Sync saved the
            // collection list to disk.
            var stored = new ContentManager();
            stored.UpdateFromStorageFile("uid-sync");
            Assert.Equal("c1", stored.Collections.Collections.Single()._id);

            // The served data is unchanged, so a second sync succeeds with nothing new; a null
            // callback is accepted.
            SyncResult again = content.Sync(null, manager.API, "uid-sync").Result;
            Assert.True(again.Success);
            Assert.False(again.UpdatesFound);
        }

        [Fact]
        public void AChecksumMismatchIsAnErrorAndLeavesNoFile()
        {
            byte[] data = Encoding.UTF8.GetBytes("patient data");
            // The checksum is taken from other bytes, so the served file cannot match it.
            Serve("Bad.patient", data, MD5Of(Encoding.UTF8.GetBytes("other data")));

            SyncResult result = content.Sync(null, manager.API, "uid-sync").Result;

            Assert.Equal(SyncErrorID.File_checksum_mismatch, result.Errors.Single().ID);
            Assert.Null(content.FindScenarioFile(content.FindScenarioByID("uid-sync", "s-Bad.patient")));
        }

        [Fact]
        public void WithoutATokenNothingIsFetched()
        {
            // An empty LoginData has no access token, so the API fails to get one and the
            // collection sync fails.
            manager._LoginData = new LoginData();

            SyncResult result = content.Sync(null, manager.API, "uid-sync").Result;

            Assert.Equal(SyncErrorID.Failed_to_sync_collection, result.Errors.Single().ID);
            Assert.Equal(APIException.APIStatusCodes.AcquireNewTokenFailure, manager.API.ApiException.StatusCode);
        }

        [Fact]
        public void TheLicenceServerRefusesTheSubscription()
        {
            // UpdateSubscription is a non-public instance method, so it is reached through
            // reflection.
            MethodInfo updateSubscription = typeof(SimStore2020Manager).GetMethod("UpdateSubscription", BindingFlags.NonPublic | BindingFlags.Instance);

            Assert.False((bool)updateSubscription.Invoke(manager, null));

            Assert.Equal(APIException.APIStatusCodes.Forbidden, manager.API.ApiException.StatusCode);
            Assert.False(manager._LoginData.OfflineButSignedIn);
            Assert.Null(manager.API.GetScenarioWhitelist().Result);
        }
    }
}
