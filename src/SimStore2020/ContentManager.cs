using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SimStore.SimStore2020.API_Dataformat;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace SimStore.SimStore2020
{
    // The user's collections, stored per user and encrypted, and the scenario files on disk.
    public class ContentManager
    {
        private static readonly string[] ScenarioExtensions = { ".scx", ".patient", ".patientcase" };

        // Starts empty; its Collections list may be null until content is loaded.
        public CollectionsSimplified Collections { get; set; } = new CollectionsSimplified();

        // "...\Example Vendor\SimStore2020" under the given folder, or the ss2020ContentFolder
        // setting, read on each call.
        private static string GetRootFolder(Environment.SpecialFolder folder)
        {
            string root = ConfigurationManager.AppSettings.Get("ss2020ContentFolder");
            return String.IsNullOrEmpty(root) ? Path.Combine(Environment.GetFolderPath(folder), "Example Vendor", "SimStore2020") : root;
        }

        private static string GetStorageFile(string userId)
        {
            return Path.Combine(GetRootFolder(Environment.SpecialFolder.ApplicationData), "Content", userId + ".json");
        }

        public string GetScenarioFolder(ScenarioSimplified scenario)
        {
            return Path.Combine(GetRootFolder(Environment.SpecialFolder.CommonApplicationData), "Scenarios", scenario._id);
        }

        public string GetScenarioFile(ScenarioSimplified scenario, string title)
        {
            return Path.Combine(GetScenarioFolder(scenario), title);
        }

        public void UpdateFromStorageFile(string userId)
        {
            Collections = LoadStorageFile(userId);
        }

        // The user's stored collections, or empty ones when none can be read for this user.
        private static CollectionsSimplified LoadStorageFile(string userId)
        {
            try
            {
                if (!String.IsNullOrEmpty(userId) && File.Exists(GetStorageFile(userId)))
                {
                    string json = CryptHelper.DecryptStorageFile(GetStorageFile(userId));
                    CollectionsSimplified stored = json == null ? null : JsonConvert.DeserializeObject<CollectionsSimplified>(json);
                    if (stored != null && stored.UserID == userId)
                    {
                        return stored;
                    }
                    Log.Info("SimStore2020, no readable stored content for user " + userId);
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "SimStore2020, unable to read content from storage");
            }
            return new CollectionsSimplified();
        }

        private void StoreToStorageFile(string userId)
        {
            if (String.IsNullOrEmpty(userId))
            {
                return;
            }
            Collections.UserID = userId;
            Collections.StorageTime = DateTime.Now;
            Collections.DeviceID = LoginDataManager.GetDeviceID();
            CryptHelper.EncryptStorageFile(GetStorageFile(userId), JsonConvert.SerializeObject(Collections));
        }

        // Every scenario of Collections when they are the user's, else of the user's stored ones.
        private IEnumerable<ScenarioSimplified> UserScenarios(string userId)
        {
            CollectionsSimplified collections = Collections;
            if (String.IsNullOrEmpty(userId) || collections?.UserID != userId)
            {
                collections = LoadStorageFile(userId);
            }
            return AllScenarios(collections);
        }

        private static IEnumerable<ScenarioSimplified> AllScenarios(CollectionsSimplified collections)
        {
            return (collections?.Collections ?? new List<CollectionSimplified>())
                .SelectMany(c => c?.scenarios ?? new List<ScenarioSimplified>())
                .Where(s => s != null);
        }

        public ScenarioSimplified FindScenarioByID(string userId, string id)
        {
            return UserScenarios(userId).FirstOrDefault(s => s._id == id);
        }

        public ScenarioSimplified FindScenarioByPath(string userId, string path)
        {
            try
            {
                string fullPath = Path.GetFullPath(path);
                // A scenario without a plain id would own the whole Scenarios folder.
                return UserScenarios(userId).FirstOrDefault(s => IsPlainName(s._id)
                    && fullPath.StartsWith(Path.GetFullPath(GetScenarioFolder(s)) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase));
            }
            catch (Exception e)
            {
                Log.Error(e, "SimStore2020, FindScenarioByPath failed for " + path);
                return null;
            }
        }

        // The scenario's .scx, .patient or .patientcase file when it is on disk, else null.
        public string FindScenarioFile(ScenarioSimplified scenario)
        {
            foreach (ScenarioFile file in scenario?.scenarioFiles ?? new List<ScenarioFile>())
            {
                string title = file?.title ?? "";
                if (ScenarioExtensions.Any(ext => title.EndsWith(ext, StringComparison.OrdinalIgnoreCase)))
                {
                    string path = GetScenarioFile(scenario, title);
                    if (File.Exists(path))
                    {
                        return path;
                    }
                }
            }
            return null;
        }

        // The full path of the patient file that a .patientcase file names, or null when it
        // cannot be read. A .patientcase is JSON, {"patientFile": "Adult.patient"} ("patient"
        // also does), or plain text whose first line is the name, relative to its own folder.
        public string FindPatientIDByFile(string patientCaseFile)
        {
            try
            {
                string text = File.ReadAllText(patientCaseFile).Trim();
                JObject json = text.StartsWith("{") ? JObject.Parse(text) : null;
                string name = json != null ? (string)(json["patientFile"] ?? json["patient"]) : text.Split('\r', '\n')[0].Trim();
                if (String.IsNullOrEmpty(name))
                {
                    Log.Error("SimStore2020, no patient file named in " + patientCaseFile);
                    return null;
                }
                return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(patientCaseFile)), name));
            }
            catch (Exception e)
            {
                Log.Error(e, "SimStore2020, unable to read " + patientCaseFile);
                return null;
            }
        }

        // Lowercase hex MD5 of the file; throws when it cannot be read.
        public static string GetMD5(string path)
        {
            using (MD5 md5 = MD5.Create())
            using (FileStream stream = File.OpenRead(path))
            {
                return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "").ToLowerInvariant();
            }
        }

        // Fetches the user's collections, downloads each scenario file that is missing or does not
        // match its size and checksum, then keeps and stores the collections for the user. All
        // awaits use ConfigureAwait(false), so a caller may block on the task; progress then
        // comes from worker threads (5% after the collections, 5-95% for the files).
        public async Task<SyncResult> Sync(Action<SyncProgress> progressCallback, API api, string userId)
        {
            SyncResult result = new SyncResult();
            SyncProgress progress = new SyncProgress();
            int lastPercent = -1;
            // Only changes of the total are passed on, not every block read.
            Action report = () =>
            {
                if (progress.TotalProgressPercent != lastPercent)
                {
                    lastPercent = progress.TotalProgressPercent;
                    progressCallback?.Invoke(progress);
                }
            };

            report();
            CollectionsSimplified collections = await api.GetCollectionsSimplified(null).ConfigureAwait(false);
            if (collections?.Collections == null)
            {
                Log.Error("SimStore2020, failed to get the collections, status " + api.ApiException.StatusCode);
                result.Errors.Add(new SyncError(SyncErrorID.Failed_to_sync_collection));
                return result;
            }
            progress.TotalProgressPercent = 5;
            report();

            // One item per local file, so a scenario in several collections is fetched once. Ids
            // and titles come from the server: only plain names may become paths.
            foreach (ScenarioSimplified scenario in AllScenarios(collections))
            {
                foreach (ScenarioFile file in scenario.scenarioFiles ?? new List<ScenarioFile>())
                {
                    if (file == null || !IsPlainName(scenario._id) || !IsPlainName(file.title) || String.IsNullOrEmpty(file.url))
                    {
                        Log.Error("SimStore2020, unusable file entry in scenario " + scenario._id);
                        result.Errors.Add(new SyncError(SyncErrorID.Failed_to_download_file));
                        continue;
                    }
                    string local = GetScenarioFile(scenario, file.title);
                    if (!progress.Items.ContainsKey(local))
                    {
                        progress.Items[local] = new SyncItem(file.url, local, Math.Max(file.filesize, 0), file.checksum) { DisplayName = file.title };
                    }
                }
            }

            foreach (SyncItem item in progress.Items.Values)
            {
                try
                {
                    if (!IsUpToDate(item))
                    {
                        Log.Info("SimStore2020, downloading " + item.URL);
                        Directory.CreateDirectory(Path.GetDirectoryName(item.LocalPath));
                        string temp = item.LocalPath + ".download";
                        bool downloaded = await api.DownloadFile(item.URL, temp, read =>
                        {
                            item.BytesRead = Math.Min(read, item.BytesTotal);
                            item.ProgressPercent = item.BytesTotal > 0 ? (int)(100 * item.BytesRead / item.BytesTotal) : 0;
                            progress.UpdateTotal(5, 90);
                            report();
                        }).ConfigureAwait(false);

                        if (!downloaded || !HasChecksum(temp, item.MD5))
                        {
                            Log.Error("SimStore2020, " + (downloaded ? "checksum mismatch for " : "failed to download ") + item.URL);
                            result.Errors.Add(new SyncError(downloaded ? SyncErrorID.File_checksum_mismatch : SyncErrorID.Failed_to_download_file));
                            File.Delete(temp);
                            continue;
                        }
                        File.Delete(item.LocalPath);
                        File.Move(temp, item.LocalPath);
                        result.UpdatesFound = true;
                    }
                    item.BytesRead = item.BytesTotal;
                    item.ProgressPercent = 100;
                    progress.UpdateTotal(5, 90);
                    report();
                }
                catch (Exception e)
                {
                    Log.Error(e, "SimStore2020, failed to sync " + item.LocalPath);
                    result.Errors.Add(new SyncError(SyncErrorID.Failed_to_download_file));
                }
            }

            Collections = collections;
            StoreToStorageFile(userId);
            progress.TotalProgressPercent = 100;
            report();
            return result;
        }

        // The local file exists and matches the size and checksum, where those are given.
        private static bool IsUpToDate(SyncItem item)
        {
            FileInfo info = new FileInfo(item.LocalPath);
            return info.Exists && (item.BytesTotal == 0 || info.Length == item.BytesTotal) && HasChecksum(item.LocalPath, item.MD5);
        }

        // True when no checksum is given or the file has it.
        private static bool HasChecksum(string path, string md5)
        {
            return String.IsNullOrEmpty(md5) || GetMD5(path).Equals(md5, StringComparison.OrdinalIgnoreCase);
        }

        // The scenario folders are shared by all users of the machine; userId is only logged.
        public void DeleteCollectionScenarios(string userId, CollectionSimplified collection)
        {
            Log.Info("SimStore2020, deleting scenarios of collection " + collection?._id + " for user " + userId);
            foreach (ScenarioSimplified scenario in collection?.scenarios ?? new List<ScenarioSimplified>())
            {
                try
                {
                    if (scenario != null && IsPlainName(scenario._id) && Directory.Exists(GetScenarioFolder(scenario)))
                    {
                        Directory.Delete(GetScenarioFolder(scenario), true);
                    }
                }
                catch (Exception e)
                {
                    Log.Error(e, "SimStore2020, unable to delete " + GetScenarioFolder(scenario));
                }
            }
        }

        public void Clear()
        {
            Collections = new CollectionsSimplified();
        }

        // A non-empty name that stays inside the folder it is combined with.
        private static bool IsPlainName(string name)
        {
            return !String.IsNullOrEmpty(name) && name != "." && name != ".."
                && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0 && name.IndexOfAny(new[] { '/', '\\', ':' }) < 0;
        }
    }
}
