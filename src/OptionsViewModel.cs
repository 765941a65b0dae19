/*
 * Backs an options window with commands for opening the online site and the registration page,
 * importing offline content, synchronizing, exporting the device key and closing. Each command
 * calls into SimboxManager and uses file and message services looked up in ServiceLocator.
 * LastSynchronization is read at construction and read again when a sync progress window asks to
 * close, and each set raises PropertyChanged so bindings refresh. The progress window fields keep
 * a second sync from starting while one is shown.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;

namespace SimStore {
	using Simbox;
	using Simbox.Client;

	public class OptionsViewModel : NotifyPropertyChangedBase {

		public OptionsViewModel() {
			UpdateLastSynchronization();
		}

		/// <summary>
		/// Every command getter builds a new RelayCommand on each read and passes no canExecute, so
		/// CanExecute always returns true.
		/// </summary>
		public ICommand BrowseCommand {
			get {
				return new RelayCommand(param => OnBrowse());
			}
		}
		public ICommand SynchronizeCommand {
			get {
				return new RelayCommand(param => OnSynchronize());
			}
		}
		public ICommand RegisterCommand {
			get {
				return new RelayCommand(param => OnRegister());
			}
		}
		public ICommand ImportCommand {
			get {
				return new RelayCommand(param => OnImport());
			}
		}
		public ICommand ExportDeviceKeyCommand {
			get {
				return new RelayCommand(param => OnExportDeviceKey());
			}
		}
		public ICommand CloseCommand {
			get {
				return new RelayCommand(param => OnRequestClose());
			}
		}

		public event EventHandler RequestClose;
		private void OnRequestClose() {
			var handler = RequestClose;

			if (handler != null) {
				handler(this, EventArgs.Empty);
			}
		}


		/// <summary>
		/// Gets the executable path of the System default Browser.
		/// </summary>
		internal string GetSystemDefaultBrowser()
		{
			// Gets the handler/command for opening a URL in the System default Browser.
			RegistryKey browserKey = Registry.ClassesRoot.OpenSubKey(string.Format(@"{0}\shell\open\command\", Uri.UriSchemeHttp));
			// The default value is the open command line, for example "C:\App\b.exe" -url "%1";
			// quotes are stripped and it is lowercased to c:\app\b.exe -url %1, then cut after
			// ".exe" to give c:\app\b.exe. A missing key or value throws, which StartProcess
			// catches.
			string browserPath = browserKey.GetValue(null).ToString().ToLower().Replace("\"", "");
			browserKey.Close();

			// Adjust the returned string to match with the syntax of the Process Start method
			return browserPath.Substring(0, browserPath.IndexOf(".exe")+4);
		}

		private void StartProcess(String URL)
		{
			try
			{
				// Starts the browser executable directly with the URL as its argument. Disposing
				// the Process only releases its handle, and the started browser keeps running.
				using (var process = new Process
				{
					StartInfo = new ProcessStartInfo(GetSystemDefaultBrowser(), URL)
					{
						UseShellExecute = false,
						CreateNoWindow = true
					}
				})
				{
					process.Start();
				}
			}
			catch
			{
				// Any failure above, including an unreadable browser registry entry, falls back to
				// Process.Start on the URL itself, which may return null when no new process is
				// started, hence the ?. before Dispose.
				Process.Start(URL)?.Dispose();
			}
		}
		private void OnRegister() {
			try
			{
				// The device key is appended as-is to the registration URL. If the fallback inside
				// StartProcess also throws, the same URL is tried once more here.
				StartProcess(SimboxManager.RegisterUrl + DeviceKey);
			}
			catch
			{
				Process.Start(SimboxManager.RegisterUrl + DeviceKey);
			}
		}

		private void OnBrowse() {
			try
			{
				StartProcess(SimboxManager.BrowseUrl);
			}
			catch
			{
				Process.Start(SimboxManager.BrowseUrl);
			}	
		}

		private void OnImport() {
			var fileService = ServiceLocator.Instance.GetService<IFileOpenService>();
			fileService.Filter = Properties.Resources.OfflineContentFilter;
			if (fileService.ShowDialog() == true) {
				var messageService = ServiceLocator.Instance.GetService<IMessageBoxService>();
				// The patient case cache is invalidated before ImportScenarios runs, whatever the
				// import's outcome.
				SimboxManager.InvalidatePatientCaseCache();

				Result result = SimboxManager.ImportScenarios(fileService.FileName, "");

				if (result == Result.Ok) {
					messageService.Show(Properties.Resources.ImportSucceeded, 
						Properties.Resources.ProgramName, 
						MessageBoxButton.OK, 
						MessageBoxImage.Asterisk);
				}
				else {
					// Config.GetMessage turns the failing Result into text appended to the generic
					// failure message.
					messageService.Show(Properties.Resources.UnableToImport + " " + Config.GetMessage(result), 
						Properties.Resources.ProgramName, 
						MessageBoxButton.OK, 
						MessageBoxImage.Hand);
				}
			}
		}

		/// <summary>
		/// Non-null only while a sync progress window is open. OnSynchronize returns early while it
		/// is set, so repeated clicks do not open a second window.
		/// </summary>
		private IView progressView = null;
		private ProgressViewModel progressViewModel = null;
		private void OnSynchronize() {
			if (progressView != null) {
				return;
			}
			SimboxManager.InvalidatePatientCaseCache();
			progressView = ViewModelLocator.Instance.CreateView<ProgressViewModel>();
			progressViewModel = new ProgressViewModel();
			EventHandler progressViewModelHandler = null;
			// The handler is declared before it is assigned so that the lambda can refer to itself
			// and unsubscribe on its first call. It then closes the window, clears progressView so
			// the next sync can start, and rereads the last sync time.
			progressViewModelHandler = (a, b) => {
				progressViewModel.RequestClose -= progressViewModelHandler;
				progressView.Close();
				progressView = null;
				UpdateLastSynchronization();
			};
			
			// The handler is subscribed and the DataContext set before Show and StartSync, so a
			// RequestClose raised by the sync, even at once, reaches the handler.
			progressViewModel.RequestClose += progressViewModelHandler;
			progressView.DataContext = progressViewModel;
			progressView.Show();
			progressViewModel.StartSync();
		}

		private void OnExportDeviceKey() {
			var messageService = ServiceLocator.Instance.GetService<IMessageBoxService>();

			// DeviceKey calls SimboxManager.DeviceId on every read. An empty key is reported to
			// the user instead of writing an empty file.
			if (string.IsNullOrEmpty(DeviceKey)) {
				messageService.Show(Properties.Resources.DeviceKeyIsEmpty, 
					Properties.Resources.ProgramName, 
					MessageBoxButton.OK, 
					MessageBoxImage.Asterisk);
				return;
			}

			var fileService = ServiceLocator.Instance.GetService<IFileSaveService>();
			fileService.DefaultExt = ".txt";
			fileService.Filter = Properties.Resources.TextFilesFilter;
			fileService.FileName = "device_key.txt";

			if (fileService.ShowDialog() == true) {
				try
                {
					// StreamWriter creates or overwrites the chosen file. Any failure to open or
					// write it is shown with the file name instead of propagating.
					using (StreamWriter outputFile = new StreamWriter(fileService.FileName)) {
						outputFile.WriteLine(DeviceKey);
					}
                }catch (Exception)
                {
					messageService.Show(string.Format(Properties.Resources.UnableToCreateFile1, fileService.FileName), 
						Properties.Resources.ProgramName, 
						MessageBoxButton.OK, 
						MessageBoxImage.Hand);
				}
			}
		}

		/// <summary>
		/// Text meant for display: a null or empty DeviceId becomes a reinstall message, while
		/// DeviceKey returns the raw value.
		/// </summary>
		public string DeviceKeyForDisplay {
			get {
				string key = SimboxManager.DeviceId();
				return (string.IsNullOrEmpty(key) ? "Invalid device key. Please reinstall the application." : key);
			}
		}

		public string DeviceKey {
			get {
				return SimboxManager.DeviceId();
			}
		}

		/// <summary>
		/// Recomputed on each read; no PropertyChanged is raised for it or for DeviceKey.
		/// </summary>
		public bool HasDeviceKey { get { return !string.IsNullOrEmpty(DeviceKey); } }

		private void UpdateLastSynchronization() {
			LastSynchronization = SimboxManager.GetLastSynced();
		}

		private string lastSynchronization;
		public string LastSynchronization {
			get { return lastSynchronization; }
			set {
				lastSynchronization = value;
				// The name "LastSynchronization" comes from the lambda through GetPropertyName.
				// The event fires on every set, even when the value is unchanged.
				OnPropertyChanged(() => LastSynchronization);
			}
		}
	}
}
