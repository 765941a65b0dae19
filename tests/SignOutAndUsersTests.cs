/*
 * Checks sign-out, the list of users backed up on this device, deleting a backed-up user,
 * switching users offline and reading the stored login. Backups are files in TestEnv.BackupFolder
 * named by user id. The constructor deletes that folder, so each test starts with no backups.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using SimStore.SimStore2020;
using Xunit;

namespace SimStore.Tests
{
    public class SignOutAndUsersTests
    {
        private readonly SimStore2020Manager manager = TestEnv.Manager;
        private readonly LoginDataManager store = new LoginDataManager();

        public SignOutAndUsersTests()
        {
            if (Directory.Exists(TestEnv.BackupFolder))
            {
                Directory.Delete(TestEnv.BackupFolder, true);
            }
        }

        [Fact]
        public void LogoutClearsTheLoginAndDeletesTheUsersBackup()
        {
            LoginData ann = TestEnv.User("uid-a", "a@x.test");
            // The stored login makes uid-a the signed-in user after ReloadLocalData. The two
            // backups stand for the users known on this device.
            store.StoreDataToStorageFile(ann);
            store.BackupUsersToStorageUpdate(ann);
            store.BackupUsersToStorageUpdate(TestEnv.User("uid-b", "b@x.test"));
            manager.ReloadLocalData();
            Assert.True(manager.IsLoggedIn);

            // Logout removes the stored login and the signed-out user's backup, but keeps the
            // other user's backup.
            Assert.True(manager.Logout());

            Assert.False(manager.IsLoggedIn);
            Assert.Equal(new[] { "b@x.test" }, manager.GetBackupUserList().Select(u => u.Email_ID));
            manager.ReloadLocalData();
            // After reloading, no stored login is found, so there is no user id.
            Assert.Null(manager.GetUserID());
        }

        [Fact]
        public void TheUserListSkipsOtherDevicesAndKeepsUnreadableFilesBlank()
        {
            store.BackupUsersToStorageUpdate(TestEnv.User("uid-a", "a@x.test"));
            LoginData elsewhere = TestEnv.User("uid-c", "c@x.test");
            // A backup carrying another device id is left out of the list. An unencrypted file
            // still gives a list entry.
            elsewhere.DeviceID = "another device";
            CryptHelper.EncryptStorageFile(Path.Combine(TestEnv.BackupFolder, "uid-c.dat"), JsonConvert.SerializeObject(elsewhere));
            File.WriteAllText(Path.Combine(TestEnv.BackupFolder, "broken.dat"), "not encrypted");

            var users = manager.GetBackupUserList();

            // There are two entries: uid-a, which needs no credential, and a blank entry with no
            // user id for broken.dat. uid-c is skipped.
            Assert.Equal(2, users.Count);
            Assert.Contains(users, u => u.Email_ID == "a@x.test" && !u.NeedCredential);
            Assert.Contains(users, u => u.UserID == null);
            // The stored file path is BackupFolder plus the user id and .dat, so it is found even
            // without an email.
            Assert.Equal(Path.Combine(TestEnv.BackupFolder, "uid-a.dat"), manager.getOfflineUserStoredFile(TestEnv.User("uid-a", null)));
        }

        [Fact]
        public void DeleteUserRemovesOnlyTheMatchingBackup()
        {
            store.BackupUsersToStorageUpdate(TestEnv.User("uid-a", "a@x.test"));
            store.BackupUsersToStorageUpdate(TestEnv.User("uid-b", "b@x.test"));

            // Users are matched by email. An unknown email returns false and deletes nothing.
            Assert.True(manager.DeleteUser("b@x.test"));
            Assert.False(manager.DeleteUser("nobody@x.test"));

            Assert.Equal(new[] { "uid-a.dat" }, Directory.GetFiles(TestEnv.BackupFolder).Select(Path.GetFileName));
        }

        [Fact]
        public void SwitchingUserOfflineSignsInTheStoredAccountWhileItsGraceLasts()
        {
            // While the account's offline grace lasts, the switch signs in offline. Result blocks
            // until the switch task ends.
            Assert.Equal(Constants.OFFLINE_SWITCHUSER_SUCCESS, manager.SwitchLoginUser(TestEnv.User("uid-a", "a@x.test")).Result);
            Assert.True(manager.IsLoggedIn);
            Assert.True(manager._LoginData.OfflineButSignedIn);
            Assert.Equal("uid-a", manager.GetUserID());

            LoginData late = TestEnv.User("uid-b", "b@x.test");
            late.Subscription.OfflineGraceExpirationDate = DateTime.Now.AddDays(-1);
            // A grace that ended yesterday fails the switch and leaves no one signed in, although
            // uid-a was signed in before.
            Assert.Equal(Constants.SWITCHUSER_LOGIN_FAIL, manager.SwitchLoginUser(late).Result);
            Assert.False(manager.IsLoggedIn);
        }

        [Fact]
        public void TheStoredLoginTellsWhoIsSignedIn()
        {
            store.StoreDataToStorageFile(TestEnv.User("uid-a", "a@x.test"));
            manager.ReloadLocalData();
            Assert.True(manager.IsLoggedIn);
            // The display name of this test user is "User" followed by its id.
            Assert.Equal("User uid-a", manager.GetUserDisplayName());

            LoginData expired = TestEnv.User("uid-a", "a@x.test");
            // A token that expired a minute ago no longer counts as signed in.
            expired.TokenExpiration = DateTime.Now.AddMinutes(-1);
            store.StoreDataToStorageFile(expired);
            manager.ReloadLocalData();
            Assert.False(manager.IsLoggedIn);

            LoginData offline = TestEnv.User("uid-a", "a@x.test");
            offline.OfflineButSignedIn = true;
            // An offline sign-in ends with its grace: an hour after the grace ended, the stored
            // login is not signed in.
            offline.Subscription.OfflineGraceExpirationDate = DateTime.Now.AddHours(-1);
            store.StoreDataToStorageFile(offline);
            manager.ReloadLocalData();
            Assert.False(manager.IsLoggedIn);
        }
    }
}
