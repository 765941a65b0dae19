// Stand-in for the scenario store client library: a working replacement, written from the call
// sites of this program. As an app store it answers unpaid: this device has bought no scenario.
namespace Simbox {
  using System;
  using System.Configuration;
  using System.IO;

  /// <summary>
  /// Folders and files the store client keeps on this machine, created when missing. The
  /// appSetting simboxDataFolder, read on each access, moves the root (e.g. for tests).
  /// </summary>
  internal static class StoreFolders {
    public static string Root {
      get {
        string root = ConfigurationManager.AppSettings["simboxDataFolder"];
        if (string.IsNullOrEmpty(root)) {
          root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Example Vendor", "SimStore");
        }
        return Directory.CreateDirectory(root).FullName;
      }
    }

    public static string Folder(string name) => Directory.CreateDirectory(Path.Combine(Root, name)).FullName;

    public static string LastSyncFile => Path.Combine(Root, "lastsync.txt");
  }
}

namespace Simbox.Client {
  using System;
  using System.Collections.Generic;

  /// <summary>
  /// Outcome of a store call. FileNotFound, CorruptedData, NoLicense and Aborted are the errors
  /// this stand-in gives.
  /// </summary>
  public enum Result {
    Ok, OK, SUCCESS, SYNC_ONGOING, WaitTimeout, UpdateAvailable, DescriptionKeysUnavailable,
    BAD_SYSTEM_CLOCK, BUILD_TYPE_MISMATCH, LICENSE_CORRUPTED, LICENSE_TAMPERED, LICENSE_NOT_FOUND,
    LICENSE_EXPIRED, LICENSE_WRONG,
    FileNotFound, CorruptedData, NoLicense, Aborted
  }

  /// <summary>
  /// Answer to whether updates of scenarios already here are fetched: Yes and UPDATE_ONLY fetch
  /// them, DOWNLOAD_NEW_CONTENT fetches only new scenarios, CANCEL ends the sync.
  /// </summary>
  public enum SyncAnswer { Yes, UPDATE_ONLY, DOWNLOAD_NEW_CONTENT, CANCEL }

  public class BasicScenarioInfo {
    public string scenarioName;
    public string guid;
    public bool hasMaterial;
    public string materialName;
  }

  public class WhitelistSyncArgs : EventArgs {
    public List<BasicScenarioInfo> MissingScenarios { get; set; }
    public List<BasicScenarioInfo> ExistingScenarios { get; set; }
  }

  public class FileDownloadEventArg : EventArgs {
    public string Filename { get; set; }
    public Result result;
  }
}
