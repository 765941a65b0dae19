using System;
using System.IO;
using Newtonsoft.Json;

namespace SimStore.SimStore2020
{
    /// <summary>
    /// Stores the current login and one backup per signed-in user, encrypted, in
    /// ApplicationData\Example Vendor\SimStore2020. SimStore2020Manager lists, finds and
    /// deletes the backups in BackupFolder itself.
    /// </summary>
    public class LoginDataManager
    {
        private static string StorageFolder => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "Example Vendor",
            "SimStore2020");

        private static string LoginFile => Path.Combine(StorageFolder, "SimStoreLogin.dat");

        internal static string BackupFolder => Path.Combine(StorageFolder, "SimStoreUserBackup");

        /// <summary>
        /// Replaces data with the stored login. A missing file leaves data as it is; a record that
        /// cannot be read, was written on another device or carries a future storage time gives
        /// an empty record.
        /// </summary>
        public void UpdateFromStorageFile(ref LoginData data)
        {
            if (!File.Exists(LoginFile))
            {
                return;
            }
            data = Read(LoginFile) ?? new LoginData();
        }

        /// <summary>
        /// Stamps the record with this device and the time, then stores it as the current login.
        /// </summary>
        public void StoreDataToStorageFile(LoginData data)
        {
            Write(LoginFile, data);
        }

        /// <summary>
        /// Updates the backup of the user, named by the user id. needCredential marks the backup
        /// so that switching to it asks for the password again; syncTimeOnly copies only the sync
        /// time into an existing backup.
        /// </summary>
        public void BackupUsersToStorageUpdate(LoginData data, bool needCredential = false, bool syncTimeOnly = false)
        {
            if (String.IsNullOrEmpty(data?.UserID))
            {
                return;
            }
            string file = Path.Combine(BackupFolder, data.UserID + ".dat");
            LoginData backup = data;
            if (syncTimeOnly)
            {
                backup = File.Exists(file) ? Read(file) : null;
                if (backup == null)
                {
                    return;
                }
                backup.SyncTime = data.SyncTime;
            }
            if (needCredential)
            {
                backup = backup.Copy();
                backup.NeedCredential = true;
            }
            Write(file, backup);
        }

        private static LoginData Read(string file)
        {
            try
            {
                LoginData data = JsonConvert.DeserializeObject<LoginData>(CryptHelper.DecryptStorageFile(file) ?? "");
                if (data == null || data.DeviceID != GetDeviceID() || data.StorageTime > DateTime.Now)
                {
                    Log.Info("Stored login data is not valid on this device");
                    return null;
                }
                return data;
            }
            catch (Exception e)
            {
                Log.Error(e, "SimStore2020, unable to read login data from storage");
                return null;
            }
        }

        private static void Write(string file, LoginData data)
        {
            data.DeviceID = GetDeviceID();
            data.StorageTime = DateTime.Now;
            CryptHelper.EncryptStorageFile(file, JsonConvert.SerializeObject(data));
        }

        /// <summary>
        /// This machine's id for stamping stored records, or "" when it cannot be read.
        /// </summary>
        internal static string GetDeviceID()
        {
            try
            {
                return HardwareValues.getUuid();
            }
            catch (Exception e)
            {
                Log.Error(e, "Error getting uuid");
                return "";
            }
        }
    }
}
