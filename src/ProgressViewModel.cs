/*
 * Drives the sync progress window. StartSync subscribes to SimboxManager's static whitelist and
 * download events, starts the sync with SyncUpdate as its question callback, and polls SyncTick
 * every half second. The whitelist event fills SyncItems, each download event marks its file's row
 * finished and the next row ongoing, and each tick moves Percentage and the time estimate forward.
 * A clean finish closes the window after 2.4 seconds through a second timer; on errors it stays
 * open with ErrorMessage set. OnRequestClose detaches the static handlers before raising
 * RequestClose.
 */
namespace SimStore
{
  using System;
  using System.Collections.Generic;
  using System.Collections.ObjectModel;
  using System.IO;
  using System.Linq;
  using System.Windows;
  using System.Windows.Threading;
  using Simbox.Client;
  using SimStore.Properties;

  /// <summary>
  /// View model for the progress window.
  /// </summary>
  public class ProgressViewModel : NotifyPropertyChangedBase
  {
    private string errorMessage = "";
    /// <summary>
    /// -1 means no row selected; UpdateSyncItem moves it to the row being worked on.
    /// </summary>
    private int selectedIndex = -1;
    /// <summary>
    /// The same collection is exposed through SyncItems; rows are replaced rather than edited so
    /// the list redraws them.
    /// </summary>
    public ObservableCollection<SyncItem> syncItems = new ObservableCollection<SyncItem>();
    private string statusText = Resources.Synchronizing;
    /// <summary>
    /// Shown until the first estimate from CalcTimeRemaining replaces it.
    /// </summary>
    private int secondsToCompletion = 300;
    /// <summary>
    /// The setter accepts only values above the current one, so percentAfter in CalcTimeRemaining
    /// is always at least 3 and never zero.
    /// </summary>
    private int percentage = 2;

    /// <summary>
    /// Check whether there are errors.
    /// </summary>
    private bool hasErrors = false;

    /// <summary>
    /// Check whether the operation has errors.
    /// </summary>
    public bool HasErrors
    {
      get { return this.hasErrors; }
      // Also raises ErrorMessage so bindings that show the message refresh when the flag flips,
      // even if the text did not change.
      set
      {
        this.hasErrors = value;
        this.OnPropertyChanged(() => this.ErrorMessage);
        this.OnPropertyChanged(() => this.HasErrors);
      }
    }

    /// <summary>
    /// Gets or sets the error message.
    /// </summary>
    public string ErrorMessage
    {
      get
      {
        return this.errorMessage;
      }
      set
      {
        // Equal values raise no notification, so bindings are not asked to reread an unchanged
        // value.
        if (this.errorMessage == value)
        {
          // Value has not changed. Do nothing.
          return;
        }

        this.errorMessage = value;

        this.OnPropertyChanged(() => this.ErrorMessage);
      }
    }

    public int SelectedIndex
    {
      get
      {
        return this.selectedIndex;
      }
      set
      {
        if (this.selectedIndex == value)
        {
          // Value has not changed. Do nothing.
          return;
        }

        this.selectedIndex = value;

        this.OnPropertyChanged(() => this.SelectedIndex);
      }
    }

    private SyncItem selectedItem;
    public SyncItem SelectedItem
    {
      get
      {
        return this.selectedItem;
      }
      set
      {
        if (this.selectedItem == value)
        {
          // Value has not changed. Do nothing.
          return;
        }

        this.selectedItem = value;

        this.OnPropertyChanged(() => this.SelectedItem);
      }
    }

    private DateTime timeBefore;
    public ObservableCollection<SyncItem> SyncItems { get { return this.syncItems; } }

    public string StatusText
    {
      get
      {
        return this.statusText;
      }
      set
      {
        this.statusText = value;

        this.OnPropertyChanged(() => this.StatusText);
      }
    }

    public int SecondsToCompletion
    {
      get
      {
        return this.secondsToCompletion;
      }
      set
      {
        this.secondsToCompletion = value;
        this.OnPropertyChanged(() => this.SecondsToCompletion);
        this.OnPropertyChanged(() => this.TotalTimeSeconds);
      }
    }
    /// <summary>
    /// Recomputed from SecondsToCompletion on each read; that setter raises this name so bound text
    /// follows.
    /// </summary>
    public string TotalTimeSeconds
    {
      get
      {
        return String.Format(Properties.Resources.TotalTimeRemainingFormat, this.SecondsToCompletion);
      }
    }

    public int Percentage
    {
      get
      {
        return this.percentage;
      }
      set
      {

        // Values above 100 are clamped, so 130 becomes 100.
        int newPercentage = (value < 100) ? value : 100;
        // Equal or lower values are ignored, so the bar never moves backward; StartSync writes the
        // field directly to reset it.
        if (newPercentage > this.percentage)
        {
          // The estimate is recalculated only here, once per rise in progress.
          this.CalcTimeRemaining(this.percentage, newPercentage);
          this.percentage = newPercentage;
          this.OnPropertyChanged(() => this.Percentage);
        }
      }
    }

    /// <summary>
    /// Treats progress as linear since timeBefore, set by the whitelist event: elapsed seconds
    /// divided by percent done, times percent left. For example 40 seconds at 20 percent gives 2
    /// seconds per percent, and 80 percent left gives 160 seconds. percentBefore is not used.
    /// </summary>
    private void CalcTimeRemaining(int percentBefore, int percentAfter)
    {
      TimeSpan timeUsed = DateTime.Now - this.timeBefore;

      double secondsForSinglePercent = timeUsed.TotalSeconds / percentAfter;

      double percentsToFinish = 100 - percentAfter;

      double secondsRemaining = (secondsForSinglePercent * percentsToFinish);
      // Convert.ToInt32 rounds to the nearest integer with halves going to even; the setter
      // notifies both the number and its formatted text.
      this.SecondsToCompletion = Convert.ToInt32(secondsRemaining);
    }

    #region Commands



    /// <summary>
    /// Gets the close command.
    /// </summary>
    public System.Windows.Input.ICommand CloseCommand
    {
      get
      {
        // Each read builds a new RelayCommand around OnClose.
        return new RelayCommand((param) =>
        {
          this.OnClose();
        });
      }
    }

    /// <summary>
    /// Gets the resynchronize command.
    /// </summary>
    public System.Windows.Input.ICommand Resynchronize
    {
      get
      {
        // Runs StartSync again on this same instance, which resets the bar and the error state.
        return new RelayCommand((param) =>
        {
          this.StartSync();
        });
      }
    }

    private void OnClose()
    {
      // Aborts the running sync before the window is asked to close, so closing the window also
      // stops the work.
      Simbox.Client.SimboxManager.SyncAbort();
      this.OnRequestClose();
    }
    #endregion Commands

    #region Events

    /// <summary>
    /// Event raised to request the window to close.
    /// </summary>
    public event EventHandler RequestClose;

    private void OnRequestClose()
    {
      // These events are static, so without removing the handlers the manager would keep this view
      // model reachable and keep calling it after the window closes.
      SimboxManager.OnWhitelistUpdated -= this.SimboxManager_OnWhitelistUpdated;
      SimboxManager.OnFileDownloaded -= this.SimboxManager_OnFileDownloaded;
      // Copying to a local keeps the null check and the call on the same delegate if a subscriber
      // detaches in between.
      EventHandler handler = this.RequestClose;
      if (handler != null)
      {
        handler(this, EventArgs.Empty);
      }
    }
    #endregion Events

    /// <summary>
    /// timer for starting sync and for displaying progress of the sync process
    /// </summary>
    private DispatcherTimer closeTimer = null;
    private DispatcherTimer tickTimer = null;
    private bool ticking = false;

    public void StartSync()
    {
      // A resync starts from an empty bar and no errors, with its handlers added once.
      this.percentage = 2;
      // The field is written directly because the setter ignores lower values; raising the
      // notification by hand moves the bound bar back.
      this.OnPropertyChanged(() => this.Percentage);
      this.HasErrors = false;
      // Removing a handler that is not attached does nothing, so this pair works on the first call
      // as well as on a resync.
      SimboxManager.OnWhitelistUpdated -= this.SimboxManager_OnWhitelistUpdated;
      SimboxManager.OnFileDownloaded -= this.SimboxManager_OnFileDownloaded;
      SimboxManager.OnWhitelistUpdated += this.SimboxManager_OnWhitelistUpdated;
      SimboxManager.OnFileDownloaded += this.SimboxManager_OnFileDownloaded;

      // SyncUpdate is handed over as the callback that asks the user about available updates; its
      // SyncAnswer goes back to the manager.
      SimboxManager.SyncStart(target => SyncUpdate(target));

      this.ticking = false;
      this.tickTimer = new DispatcherTimer();
      this.tickTimer.Tick += this.OnTick;
      // Ticks every 500 ms on the dispatcher thread, each one polling SyncTick through OnTick.
      this.tickTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
      this.tickTimer.Start();

      this.closeTimer = new DispatcherTimer();
      this.closeTimer.Tick += this.OnCloseTick;
      // Only configured here; OnTick starts it once the sync ends without errors, and OnCloseTick
      // then fires once after 2.4 seconds.
      this.closeTimer.Interval = new TimeSpan(0, 0, 0, 0, 2400);
    }

    private void SimboxManager_OnFileDownloaded(object sender, FileDownloadEventArg e)
    {
      App.Log("File downloaded: " + e.Filename);
      // Rows store bare file names, so the downloaded path is cut to its file name before
      // matching.
      this.UpdateSyncItem(System.IO.Path.GetFileName(e.Filename), e.result);
    }

    private void UpdateSyncItem(string filename, Result result)
    {

      // A file can match a scenario row or a material row; the first match in list order wins.
      SyncItem si = this.SyncItems.FirstOrDefault(x => x.ScenarioFilename == filename || x.MaterialFilename == filename);
      // When nothing matched, si is null and idx is -1, so the block below then treats row 0 as
      // the next item.
      int idx = this.SyncItems.IndexOf(si);
      if (si != null)
      {
        // The finished row gets 100 percent and exactly one of IsSuccess or IsFailure.
        si.Percentage = 100;
        si.IsOngoing = false;
        si.IsSuccess = (result == Result.SUCCESS);
        si.IsFailure = !si.IsSuccess;
        // SyncItem raises no change notifications, so the row is removed and reinserted at the
        // same index to make the list redraw it; Invoke runs each change on the UI thread and
        // waits.
        Application.Current.Dispatcher.Invoke(new Action(() => { this.SyncItems.RemoveAt(idx); }));
        Application.Current.Dispatcher.Invoke(new Action(() => { this.SyncItems.Insert(idx, si); }));
        // ProgressWindow scrolls the selected item to the center whenever the items change.
        this.SelectedIndex = idx;
        this.SelectedItem = si;
      }

      // The row after the finished one becomes the ongoing one, walking the highlight down the
      // list in download order.
      if (this.SyncItems.Count > (idx + 1))
      {
        si = this.SyncItems[idx + 1];
        if (si != null)
        {
          si.Percentage = 0;
          si.IsOngoing = true;
          si.IsSuccess = false;
          si.IsFailure = false;
          Application.Current.Dispatcher.Invoke(new Action(() => { this.SyncItems.RemoveAt(idx + 1); }));
          Application.Current.Dispatcher.Invoke(new Action(() => { this.SyncItems.Insert(idx + 1, si); }));
          this.SelectedIndex = idx + 1;
          this.SelectedItem = si;
        }
      }
    }

    private void SimboxManager_OnWhitelistUpdated(object sender, WhitelistSyncArgs e)
    {
      App.Log("Whitelist updated");
      // Start time for CalcTimeRemaining; every later estimate measures from this moment.
      this.timeBefore = DateTime.Now;
      // A null list is logged as -1 so it can be told apart from an empty one.
      App.Log(String.Format("{0}  --  SimboxManager_OnWhitelistUpdated: Number of existingScenarios:{1}, Number of missingScenarios: {2}"
        , DateTime.Now.Ticks
      , ((e.ExistingScenarios != null) ? e.ExistingScenarios.Count : -1)
      , ((e.MissingScenarios != null) ? e.MissingScenarios.Count : -1)));
      // The list is rebuilt from scratch each time the whitelist arrives.
      this.SyncItems.Clear();
      if (e.MissingScenarios != null)
      {
        // Only the first missing scenario starts as ongoing; first is already false when its
        // material row is built, so no material row starts ongoing.
        bool first = true;
        foreach (BasicScenarioInfo bi in e.MissingScenarios)
        {
          // The display name drops "." plus the guid and then the extension, so "name.g1.ext" with
          // guid "g1" becomes "name".
          SyncItem missingScenario = new SyncItem()
          {
            Name = Path.GetFileNameWithoutExtension(bi.scenarioName.Replace("." + bi.guid, ""))
          ,
            ScenarioFilename = bi.scenarioName
          ,
            IsMaterial = false
          ,
            Percentage = 0
          ,
            IsSuccess = false
          ,
            IsFailure = false
          ,
            IsOngoing = first
          };
          first = false;
          this.SyncItems.Add(missingScenario);
          App.Log("Adding scenario " + bi.scenarioName + " to sync list");
          if (bi.hasMaterial == true)
          {
            // The material row also keeps ScenarioFilename, and its name reads as the material
            // name, "for", then the scenario name.
            SyncItem missingScenarioMaterial = new SyncItem()
            {
              Name = String.Format("{0} for {1}", Path.GetFileNameWithoutExtension(bi.materialName.Replace("." + bi.guid, ""))
          , missingScenario.Name)
            ,
              ScenarioFilename = bi.scenarioName
            ,
              IsMaterial = true
            ,
              MaterialFilename = bi.materialName
            ,
              Percentage = 0
            ,
              IsSuccess = false
            ,
              IsFailure = false
            ,
              IsOngoing = first
            };
            this.SyncItems.Add(missingScenarioMaterial);
            App.Log("Adding material " + bi.materialName + " to sync list");
          }
        }
      }

      // Scenarios already present are appended after the missing ones and start complete and
      // successful.
      if (e.ExistingScenarios != null)
      {
        foreach (BasicScenarioInfo bi in e.ExistingScenarios)
        {
          SyncItem existingScenario = new SyncItem()
          {
            Name = Path.GetFileNameWithoutExtension(bi.scenarioName.Replace("." + bi.guid, ""))
          ,
            ScenarioFilename = bi.scenarioName
          ,
            IsMaterial = false
          ,
            Percentage = 100
          ,
            IsSuccess = true
          ,
            IsFailure = false
          ,
            IsOngoing = false
          };
          this.SyncItems.Add(existingScenario);
          App.Log("Adding scenario " + bi.scenarioName + " to sync list");
          if (bi.hasMaterial == true)
          {
            SyncItem existingScenarioMaterial = new SyncItem()
            {
              Name = String.Format("{0} for {1}", Path.GetFileNameWithoutExtension(bi.materialName.Replace("." + bi.guid, ""))
          , existingScenario.Name)
            ,
              ScenarioFilename = bi.scenarioName
            ,
              IsMaterial = true
            ,
              MaterialFilename = bi.materialName
            ,
              Percentage = 100
            ,
              IsSuccess = true
            ,
              IsFailure = false
            ,
              IsOngoing = false
            };
            this.SyncItems.Add(existingScenarioMaterial);
            App.Log("Adding material " + bi.materialName + " to sync list");
          }
        }
      }
    }

    /// <summary>
    /// Fires once: the handler detaches and the timer stops first, and the window closes only if no
    /// error has been set.
    /// </summary>
    public void OnCloseTick(object sender, EventArgs e)
    {
      this.closeTimer.Tick -= this.OnCloseTick;
      this.closeTimer.Stop();
      if (!this.HasErrors)
      {
        this.OnRequestClose();
      }
    }
    public void OnTick(object sender, EventArgs e)
    {
      // Skips a tick while an earlier OnTick has not finished.
      if (!this.ticking)
      {
        this.ticking = true;
        int progress;
        string status;
        List<string> failedImports;
        // Any result other than SYNC_ONGOING ends the sync, whether it succeeded or failed.
        Result res = SimboxManager.SyncTick(out progress, out status, out failedImports);
        if (res == Result.SYNC_ONGOING)
        {
          this.Percentage = progress;
          // An empty status keeps the previous text.
          if (status.Length > 0)
          {
            this.StatusText = status;
          }
        }
        else
        {
          if (this.tickTimer != null)
          {
            this.tickTimer.Stop();
          }
          this.tickTimer = null;
          // Pushes the bar to full through the setter, which still ignores it if the bar is
          // already at 100.
          this.Percentage = 100;
          App.Log("Sync Done");
          if (res == Result.SUCCESS)
          {
            // A successful run can still report failed imports; that counts as an error and keeps
            // the window open.
            if (failedImports.Count > 0)
            {
              this.ErrorMessage = Properties.Resources.SyncCompleteButOneorMoreScenarioFailed;
              App.Log("ERROR: " + this.ErrorMessage);
              this.HasErrors = true;
            }
          }
          else
          {
            // The failure text joins the general message with Config.GetMessage, which turns the
            // result code into a resource text.
            this.ErrorMessage = Properties.Resources.SyncFailed + " " + Config.GetMessage(res);
            App.Log("ERROR: " + this.ErrorMessage);
            this.HasErrors = true;
          }
          if (!this.HasErrors)
          {
            this.closeTimer.Start();
          }
        }
        this.ticking = false;
      }
    }

    /// <summary>
    /// Lists the offered items one per line between two resource texts and maps the box's buttons:
    /// Yes to UPDATE_ONLY, No to DOWNLOAD_NEW_CONTENT, and any other result to CANCEL.
    /// </summary>
    private SyncAnswer SyncUpdate(List<string> target)
    {
      IMessageBoxService ms = ServiceLocator.Instance.GetService<IMessageBoxService>();
      string question = Properties.Resources.ThereAreNewUpdates + Environment.NewLine
       + string.Join(Environment.NewLine, target.ToArray()) + Environment.NewLine + Properties.Resources.AlsoDownloadTheseUpdates;

      System.Windows.MessageBoxResult mr = ms.Show(question, Properties.Resources.ProgramName, System.Windows.MessageBoxButton.YesNoCancel, System.Windows.MessageBoxImage.Question);
      if (mr == System.Windows.MessageBoxResult.Yes)
      {
        return SyncAnswer.UPDATE_ONLY;
      }
      else if (mr == System.Windows.MessageBoxResult.No)
      {
        return SyncAnswer.DOWNLOAD_NEW_CONTENT;
      }
      else
      {
        return SyncAnswer.CANCEL;
      }
    }

  }

  /// <summary>
  /// One row in the progress list, either a scenario or its material; its auto-properties raise no
  /// change notification, so the view model replaces rows to refresh them.
  /// </summary>
  public class SyncItem
  {
    public string Name
    {
      get;
      set;
    }

    public string ScenarioFilename
    {
      get;
      set;
    }

    public bool IsMaterial
    {
      get;
      set;
    }

    public string MaterialFilename
    {
      get;
      set;
    }

    public bool IsSuccess
    {
      get;
      set;
    }

    public bool IsFailure
    {
      get;
      set;
    }

    public bool IsOngoing
    {
      get;
      set;
    }

    public int Percentage
    {
      get;
      set;
    }

    /// <summary>
    /// Shows only the name; a null Name formats as an empty string.
    /// </summary>
    public override string ToString()
    {
      return String.Format("{0}", this.Name);
    }
  }
}
