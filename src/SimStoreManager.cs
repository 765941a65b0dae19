namespace SimStore
{
  using System;
  using System.Diagnostics;
  using System.IO;
  using System.Reflection;
  using System.Windows;
  using System.Windows.Forms;
  using Simbox;
  using Simbox.Client;

  using SimStore.Properties;

  public class SimStoreManager
  {
    private bool _isAppInstalled = false;

    private static SimStoreManager instance;

    public static SimStoreManager Instance
    {
      get
      {
        if (instance == null)
        {

          instance = new SimStoreManager();
        }
        return instance;
      }
    }

    public String LastSynchronization
    {
      get
      {
        return SimboxManager.GetLastSynced();
      }
    }

    public String ScenarioFolder
    {
      get
      {
        return SimboxManager.ScenarioFolder;
      }
    }

    public bool HasDeviceId
    {
      get
      {
        return !string.IsNullOrEmpty(SimboxManager.DeviceId());
      }
    }

    #region Constants

    /// <summary>
    /// Prefix to add to all log messages.
    /// </summary>
    private const string LogMessagePrefix = "[simbox] ";

    #endregion Constants

    #region Attributes
    private static bool deviceIdInited = false;

    /// <summary>
    /// Final content path after translation from content Simbox ID to file path.
    /// </summary>
    private string supportMaterialContentPath;

    /// <summary>
    /// Support material window.
    /// </summary>
    private SupportMaterialWindow window;

    /// <summary>
    /// Options dialog.
    /// </summary>
    private IView view;
    #endregion Attributes

    /// <summary>
    /// Called whenever the last synchronization value changes.
    /// </summary>
    public event Action<string> OnLastSynchronizationChanged;

    /// <summary>
    /// Callback for writing log data.
    /// </summary>
    /// <param name="message">Message to log.</param>
    private static void LogCallback(string message)
    {
      Log.Info(message);
      Console.WriteLine(message);
    }

    private string _appPath = "";

    /// <summary>
    /// Constructor.
    /// </summary>
    private SimStoreManager()
    {
      this._appPath = Assembly.GetExecutingAssembly().CodeBase;
      Config.InitializeLocators();
      // This is a static flag, so log callback registration and device initialization happen once
      // per process.
      if (!deviceIdInited)
      {
        SimboxManager.RegisterLogWriteCallback(LogCallback);
        SimboxManager.InitDeviceId("SimSW", ProductVersion);
        deviceIdInited = true;

      }
    }

    /// <summary>
    /// The application version, e.g. 13.2; App starts with it too.
    /// </summary>
    internal static double ProductVersion
    {
      get
      {
        FileVersionInfo fileVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
        // For example, product version 2.5 gives 2.5, and 2.10 gives 2.1.
        return double.Parse(fileVersion.ProductMajorPart + "." + fileVersion.ProductMinorPart, System.Globalization.CultureInfo.InvariantCulture);
      }
    }

    /// <summary>
    /// Search the folder "SupportMaterialsFolder" for the support material given by 'guid', and returns the filename as output
    /// </summary>
    /// <param name="guid">the scenario GUID</param>
    /// <param name="output">the filename of the support material</param>
    /// <returns>true if support material was found</returns>
    private static bool FindSupportMaterial(string guid, ref string output)
    {
      if (String.IsNullOrEmpty(guid))
      {
        output = null;
        return false;
      }

      // A cached path is reused while its file still exists and still contains the guid. Both are
      // compared lowercased.
      guid = guid.ToLower();
      if ((output != null) && output.ToLower().Contains(guid) && File.Exists(output))
      {
        return true;
      }

      // The first matching file in directory order wins. Directory.GetFiles throws if the folder
      // does not exist.
      foreach (string filename in Directory.GetFiles(SimboxManager.SupportMaterialFolder))
      {
        if (filename.ToLower().Contains(guid))
        {
          output = filename;
          return true;
        }
      }
      output = null;
      return false;
    }


    /// <summary>
    /// Opens a support material swf for the given guid
    /// </summary>
    /// <param name="guid">GUID of the scenario</param>
    public void SupportMaterialByGuid(string guid)
    {
      // An empty guid clears the cached path, which leads to the message below.
      FindSupportMaterial(guid, ref supportMaterialContentPath);

      if (String.IsNullOrEmpty(supportMaterialContentPath))
      {
        IMessageBoxService ms = ServiceLocator.Instance.GetService<IMessageBoxService>();
        ms.Show(Resources.NoSupportMaterial, Resources.SimStore, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
        return;
      }

      SupportMaterialByFilename(supportMaterialContentPath);
    }

    /// <summary>
    /// Opens a support material swf for the specified swf filename - may be deprecated
    /// </summary>
    /// <param name="fileName">File name of swf</param>
    public void SupportMaterialByFilename(string fileName)
    {
      // Create window, if we don't have one. Otherwise bring the existing window forward and
      // make sure it's restored.
      if (this.window == null || !this.window.IsHandleCreated)
      {
        this.window = new SupportMaterialWindow();
      }
      else
      {
        if (this.window.WindowState == FormWindowState.Minimized)
        {
          this.window.WindowState = FormWindowState.Normal;
        }

        this.window.BringToFront();
      }

      this.window.Show(fileName);
    }

    /// <summary>
    /// An empty string means no message to show. Results not listed fall back to the
    /// license-not-found text.
    /// </summary>
    public string GetScenarioStartErrorMessage(Result result)
    {
      switch (result)
      {
        case Result.SUCCESS:
        case Result.BUILD_TYPE_MISMATCH: return "";
        case Result.LICENSE_CORRUPTED:
        case Result.LICENSE_TAMPERED: return Properties.Resources.SimStoreError_LicenseFileCorrupted;
        case Result.BAD_SYSTEM_CLOCK: return Properties.Resources.SimStoreError_ClockWrong;
        case Result.LICENSE_NOT_FOUND: return Properties.Resources.SimStoreError_LicenseCouldNotBeFound;
        case Result.LICENSE_EXPIRED: return Properties.Resources.SimStoreError_ScenarioExpired;
        case Result.LICENSE_WRONG: return Properties.Resources.SimStoreError_LicenseCouldNotBeFound;
        default: return Properties.Resources.SimStoreError_LicenseCouldNotBeFound;
      }
    }

    public void Options()
    {
      if (this._isAppInstalled)
      {
        Process.Start(this._appPath);
      }
      else
      {
        // Create window, if we don't have one. Otherwise bring the existing window forward and
        // make sure it's restored.
        if (this.view != null)
        {
          this.view.BringIntoView();
        }
        else
        {
          // Must call this outside of the 'if(get)' statement, so that view model code gets registered.
          SimboxManager.DeviceId();

          this.view = ViewModelLocator.Instance.CreateView<OptionsViewModel>();
          OptionsViewModel viewModel = new OptionsViewModel();
          viewModel.PropertyChanged += (s, e) =>
          {
            if (e.PropertyName == "LastSynchronization" && this.OnLastSynchronizationChanged != null)
            {
              OnLastSynchronizationChanged(viewModel.LastSynchronization);
            }
          };

          EventHandler handler = null;
          // The handler unhooks itself and clears the view, so the next call builds a new window.
          handler = new EventHandler((a, b) =>
          {
            viewModel.RequestClose -= handler;
            this.view.Close();
            this.view = null;
          });

          viewModel.RequestClose += handler;
          this.view.DataContext = viewModel;
          this.view.ShowModal();
        }
      }
    }

    /// <summary>
    /// These methods each run one command on a new OptionsViewModel that is not kept afterwards.
    /// </summary>
    public void Browse()
    {
      OptionsViewModel o = new OptionsViewModel();
      o.BrowseCommand.Execute(null);
    }

    public void Register()
    {
      OptionsViewModel o = new OptionsViewModel();
      o.RegisterCommand.Execute(null);
    }

    public void Synchronize()
    {
      OptionsViewModel o = new OptionsViewModel();
      o.SynchronizeCommand.Execute(null);
    }

    public void Import()
    {
      OptionsViewModel o = new OptionsViewModel();
      o.ImportCommand.Execute(null);
    }

    /// <summary>
    /// Returns whether support material may exist for the guid
    /// </summary>
    /// <param name="guid">GUID of the scenario</param>
    /// <returns>true if a guid is given</returns>
    public bool HasSupportMaterial(string guid)
    {
      if (!String.IsNullOrEmpty(guid))
      {
        return true;
      }
      return false;
    }
  }
}
