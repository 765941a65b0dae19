// Stand-in for the scenario store client library: a working replacement, written from the call
// sites of this program. As an app store it answers unpaid: this device has bought no scenario.
// Only a test's own call to SimboxManager.MarkBought marks a scenario as bought.
namespace Simbox.Client {
  using System;
  using System.Collections.Generic;
  using System.Configuration;
  using System.Globalization;
  using System.IO;
  using System.IO.Compression;
  using System.Linq;
  using System.Net.NetworkInformation;
  using System.Security.Cryptography;
  using System.Text;
  using System.Threading;

  public static class SimboxManager {
    private static readonly object sync = new object();
    private static Action<string> logWrite;
    private static string deviceId = "";

    // Bought scenarios: file name to the file the store serves it from. Empty at start (unpaid).
    // This is also the whole store catalogue.
    private static readonly Dictionary<string, string> bought = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

    // Patient cases found in the scenario folder by the last scan: file name to path.
    private static readonly Dictionary<string, string> patientCases = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

    // State of the running or last sync. The worker queues the events and the question of the
    // full sync; SyncTick runs them on the caller's thread.
    private static Thread worker;
    private static bool started, checkOnly, finished;
    private static volatile bool abort;
    private static Result final;
    private static int progress;
    private static string statusText = "";
    private static List<string> failed = new List<string>();
    private static readonly Queue<Action> pending = new Queue<Action>();
    private static readonly ManualResetEvent done = new ManualResetEvent(false);

    public static event EventHandler<WhitelistSyncArgs> OnWhitelistUpdated;
    public static event EventHandler<FileDownloadEventArg> OnFileDownloaded;

    public static string RegisterUrl => ConfigurationManager.AppSettings["simboxRegisterUrl"] ?? "https://store.example/register?key=";
    public static string BrowseUrl => ConfigurationManager.AppSettings["simboxBrowseUrl"] ?? "https://store.example/";
    public static string ScenarioFolder => StoreFolders.Folder("Scenarios");
    public static string SupportMaterialFolder => StoreFolders.Folder("SupportMaterial");

    public static void RegisterLogWriteCallback(Action<string> callback) => logWrite = callback;

    private static void Log(string message) => logWrite?.Invoke(message);

    /// <summary>
    /// Computes the device key from this machine (name, user, network address) and the product.
    /// </summary>
    public static void InitDeviceId(string product, double version) {
      string machine = Environment.MachineName + "|" + Environment.UserName + "|" + NetworkAddress() + "|" + product;
      byte[] hash;
      using (SHA1 sha = SHA1.Create()) {
        hash = sha.ComputeHash(Encoding.UTF8.GetBytes(machine));
      }
      StringBuilder key = new StringBuilder();
      for (int i = 0; i < hash.Length; i++) {
        key.Append(i > 0 && i % 2 == 0 ? "-" : "").Append(hash[i].ToString("X2"));
      }
      deviceId = key.ToString();
      Log("Device id initialized for " + product + " " + version.ToString(CultureInfo.InvariantCulture));
    }

    public static string DeviceId() => deviceId;

    // The lowest physical address of the network adapters other than loopback, or "".
    private static string NetworkAddress() {
      try {
        return NetworkInterface.GetAllNetworkInterfaces()
          .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
          .Select(n => n.GetPhysicalAddress().ToString())
          .Where(a => a.Trim('0').Length > 0)
          .OrderBy(a => a, StringComparer.Ordinal).FirstOrDefault() ?? "";
      }
      catch (Exception) {
        return "";
      }
    }

    /// <summary>
    /// For tests only: marks a scenario as bought by this device; the store serves it from sourceFile.
    /// </summary>
    public static void MarkBought(string scenarioName, string sourceFile) {
      lock (sync) bought[Path.GetFileName(scenarioName)] = sourceFile;
    }

    public static string GetLastSynced() {
      string file = StoreFolders.LastSyncFile;
      return File.Exists(file) ? File.ReadAllText(file).Trim() : "";
    }

    public static void InvalidatePatientCaseCache() {
      lock (sync) patientCases.Clear();
    }

    private static bool IsScenario(string name) =>
      name.EndsWith(".scx", StringComparison.OrdinalIgnoreCase) || name.EndsWith(".patient", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Imports the scenarios of a zip package into the scenario folder; they must all be bought.
    /// The password is not used: the stand-in reads plain zip packages.
    /// </summary>
    public static Result ImportScenarios(string file, string password) {
      if (string.IsNullOrEmpty(file) || !File.Exists(file)) {
        Log("Import: file not found: " + file);
        return Result.FileNotFound;
      }
      try {
        using (FileStream stream = File.OpenRead(file)) {
          byte[] magic = new byte[4];
          if (stream.Read(magic, 0, 4) != 4 || magic[0] != 'P' || magic[1] != 'K' || magic[2] != 3 || magic[3] != 4) {
            Log("Import: not a scenario package: " + file);
            return Result.CorruptedData;
          }
          stream.Position = 0;
          using (ZipArchive zip = new ZipArchive(stream, ZipArchiveMode.Read)) {
            List<ZipArchiveEntry> entries = zip.Entries.Where(e => e.Name.Length > 0).ToList();
            List<string> scenarios = entries.Select(e => e.Name).Where(IsScenario).ToList();
            if (scenarios.Count == 0) {
              Log("Import: no scenario in " + file);
              return Result.CorruptedData;
            }
            lock (sync) {
              string notBought = scenarios.FirstOrDefault(s => !bought.ContainsKey(s));
              if (notBought != null) {
                Log("Import: scenario not bought: " + notBought);
                return Result.NoLicense;
              }
            }
            string folder = ScenarioFolder;
            foreach (ZipArchiveEntry entry in entries) {
              // Only the file name is kept, so no entry is written outside the folder.
              using (Stream input = entry.Open())
              using (FileStream output = File.Create(Path.Combine(folder, entry.Name))) {
                input.CopyTo(output);
              }
            }
            Log("Import: " + scenarios.Count + " scenario(s) imported from " + file);
            return Result.Ok;
          }
        }
      }
      catch (Exception e) when (e is InvalidDataException || e is IOException) {
        Log("Import: failed to read " + file + ": " + e.Message);
        return Result.CorruptedData;
      }
    }

    /// <summary>
    /// Full sync: fetches the bought scenarios missing here, and those changed in the store when
    /// updates answers so. Follow it with SyncTick until that stops returning SYNC_ONGOING.
    /// </summary>
    public static void SyncStart(Func<List<string>, SyncAnswer> updates) {
      Start(false, () => FullSync(updates));
    }

    /// <summary>
    /// Check only, nothing is fetched: calls updates with the available updates when there are
    /// (removed is not called: no scenario is withdrawn). Follow it with SyncTick until that stops
    /// returning WaitTimeout.
    /// </summary>
    public static void SyncStart(Func<List<string>, SyncAnswer> updates, Func<List<string>, SyncAnswer> removed) {
      Start(true, () => CheckSync(updates));
    }

    private static void Start(bool check, Func<Result> work) {
      SyncAbort();
      worker?.Join();
      lock (sync) {
        pending.Clear();
        failed = new List<string>();
        started = true;
        checkOnly = check;
        abort = finished = false;
        progress = 0;
        statusText = "";
        done.Reset();
      }
      worker = new Thread(() => {
        Result result;
        try {
          result = work();
        }
        catch (Exception e) {
          Log("Sync failed: " + e.Message);
          result = Result.Aborted;
        }
        Log("Sync ended: " + result);
        lock (sync) {
          final = result;
          finished = true;
          done.Set();
        }
      });
      worker.IsBackground = true;
      worker.Start();
    }

    public static void SyncAbort() {
      lock (sync) {
        abort = started && !finished;
        Monitor.PulseAll(sync);
      }
    }

    /// <summary>
    /// Full sync: SYNC_ONGOING while it runs, then SUCCESS (with the failed scenarios) or an error.
    /// Check: WaitTimeout (after waiting up to 100 ms) until answered, then OK or UpdateAvailable
    /// (percent is then the number of updates).
    /// Aborted when no sync was started.
    /// </summary>
    public static Result SyncTick(out int percent, out string status, out List<string> failedImports) {
      if (checkOnly) {
        done.WaitOne(100);
      }
      List<Action> run;
      lock (sync) {
        run = pending.ToList();
        pending.Clear();
      }
      run.ForEach(action => action());
      lock (sync) {
        percent = progress;
        status = statusText;
        failedImports = new List<string>(failed);
        if (!started) {
          return Result.Aborted;
        }
        if (!finished || pending.Count > 0) {
          return checkOnly ? Result.WaitTimeout : Result.SYNC_ONGOING;
        }
        return final;
      }
    }

    private static void Post(Action action) {
      lock (sync) pending.Enqueue(action);
    }

    private static void Report(int percent, string status) {
      lock (sync) {
        progress = percent;
        statusText = status;
      }
      Log(status);
    }

    // Scans the scenario folder into the patient case cache and returns a copy of it, with a copy
    // of the store catalogue.
    private static Dictionary<string, string> Scan(out Dictionary<string, string> catalogue) {
      string[] files = Directory.GetFiles(ScenarioFolder).Where(f => IsScenario(f)).ToArray();
      lock (sync) {
        patientCases.Clear();
        foreach (string file in files) {
          patientCases[Path.GetFileName(file)] = file;
        }
        catalogue = new Dictionary<string, string>(bought, StringComparer.OrdinalIgnoreCase);
        return new Dictionary<string, string>(patientCases, StringComparer.OrdinalIgnoreCase);
      }
    }

    // A scenario here is changed in the store when the store's file is newer or of another size.
    private static bool Changed(string source, string local) {
      return File.Exists(source) && (File.GetLastWriteTimeUtc(source) > File.GetLastWriteTimeUtc(local)
        || new FileInfo(source).Length != new FileInfo(local).Length);
    }

    private static BasicScenarioInfo Info(string name) {
      // A guid made from the name; it does not occur in the name.
      using (MD5 md5 = MD5.Create()) {
        string guid = new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(name.ToLowerInvariant()))).ToString("N");
        return new BasicScenarioInfo() { scenarioName = name, guid = guid, hasMaterial = false, materialName = "" };
      }
    }

    private static Result CheckSync(Func<List<string>, SyncAnswer> updates) {
      Dictionary<string, string> catalogue;
      Dictionary<string, string> local = Scan(out catalogue);
      List<string> available = catalogue.Keys.Where(n => !local.ContainsKey(n) || Changed(catalogue[n], local[n])).ToList();
      if (available.Count > 0) {
        updates(available);
      }
      Report(available.Count, available.Count + " update(s) available");
      return available.Count > 0 ? Result.UpdateAvailable : Result.OK;
    }

    private static Result FullSync(Func<List<string>, SyncAnswer> updates) {
      Report(5, "Reading the store catalogue");
      Dictionary<string, string> catalogue;
      Dictionary<string, string> local = Scan(out catalogue);
      List<BasicScenarioInfo> missing = catalogue.Keys.Where(n => !local.ContainsKey(n)).Select(Info).ToList();
      List<BasicScenarioInfo> existing = catalogue.Keys.Where(n => local.ContainsKey(n)).Select(Info).ToList();
      List<string> changed = existing.Select(i => i.scenarioName).Where(n => Changed(catalogue[n], local[n])).ToList();
      Post(() => OnWhitelistUpdated?.Invoke(null, new WhitelistSyncArgs() { MissingScenarios = missing, ExistingScenarios = existing }));

      List<string> fetch = missing.Select(i => i.scenarioName).ToList();
      if (changed.Count > 0) {
        // Asked on the caller's thread at its next SyncTick; the worker waits for the answer.
        SyncAnswer? answer = null;
        Post(() => {
          SyncAnswer a = SyncAnswer.CANCEL;
          try {
            a = updates(changed);
          }
          finally {
            lock (sync) {
              answer = a;
              Monitor.PulseAll(sync);
            }
          }
        });
        lock (sync) {
          while (answer == null && !abort) {
            Monitor.Wait(sync);
          }
        }
        if (answer == null || answer == SyncAnswer.CANCEL) {
          return Result.Aborted;
        }
        if (answer != SyncAnswer.DOWNLOAD_NEW_CONTENT) {
          fetch.AddRange(changed);
        }
      }

      for (int i = 0; i < fetch.Count; i++) {
        if (abort) {
          return Result.Aborted;
        }
        Report(10 + (90 * i / fetch.Count), "Downloading " + fetch[i]);
        string target = Path.Combine(ScenarioFolder, fetch[i]);
        Result result = Fetch(catalogue[fetch[i]], target);
        if (result != Result.SUCCESS) {
          lock (sync) failed.Add(fetch[i]);
        }
        Post(() => OnFileDownloaded?.Invoke(null, new FileDownloadEventArg() { Filename = target, result = result }));
      }
      File.WriteAllText(StoreFolders.LastSyncFile, DateTime.Now.ToString(CultureInfo.CurrentCulture));
      Report(100, "Synchronization complete");
      return Result.SUCCESS;
    }

    private static Result Fetch(string source, string target) {
      if (string.IsNullOrEmpty(source) || !File.Exists(source)) {
        Log("Download failed, not in the store: " + source);
        return Result.FileNotFound;
      }
      try {
        File.Copy(source, target, true);
        return Result.SUCCESS;
      }
      catch (Exception e) {
        Log("Download failed: " + e.Message);
        return Result.CorruptedData;
      }
    }
  }
}
