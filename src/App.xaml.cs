/*
 * Starts the WPF client either as a one-shot console command or as the options window. Main reads
 * the GUI language from the registry, lets lang=, product=, version= and command= arguments
 * override the static fields, registers Log with SimboxManager and runs the application. OnStartup
 * then checks command: for a console command it does the work and shuts down with an exit code
 * before any window exists. Otherwise it sets the culture, hooks dispatcher exceptions, sends a
 * session-start event and shows OptionsWindow bound to OptionsViewModel, and OnExit sends the
 * matching session-end event. The static fields are set in Main and read later in OnStartup.
 */
using Laerdal.Events.Models.Enums;
using Lleap.Common.Configs;
using Lleap.EventHub.Handler.Services.LleapEventHubHandler;
using Simbox.Client;
using SimStore.SimStore2020;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Console = System.Console;


namespace SimStore
{
    /// <summary>
    /// SimStore wpf application on the client side, used to fetch supported product info and content!
    /// </summary>
    public partial class App : Application
    {
        private static string lang = "en";           // selected GUI language
        private static string productName = "SimSW"; // default for backward capability (use SimSW in command line to use SimStore for SimView)
        /// <summary>
        /// Overwritten by a version= argument in Main before it is passed to InitDeviceId.
        /// </summary>
        private static double productVersion = SimStoreManager.ProductVersion; //gets set to application version
        /// <summary>
        /// Set only from a command= argument; OnStartup compares it with isuptodate, logout2020,
        /// login2020, username2020, sync2020, test2020 and sync, and any other value, including the
        /// empty default, opens the GUI without an automatic sync.
        /// </summary>
        private static string command = "";
        /// <summary>
        /// Opened by the first Log call that succeeds and then kept open for the rest of the
        /// process; while the folder or file cannot be opened it stays null, and each later Log
        /// call tries again.
        /// </summary>
        private static TextWriter logWriter = null;


        public App()
        {
            InitializeComponent();
        }

        //
        // Log method. Overloaded to create method that accept default param.
        //
        public static void Log(string message)
        {
            // create complete message
            string completeMessage = string.Format("{0} > {1}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), message).Replace("\n", Environment.NewLine);

            // The folder is resolved and the file opened only on the first successful call, so the
            // month in the file name is the month of that call, not of each message.
            if (logWriter == null)
            {
                // Get node log location
                var baseFolders = new ConfigStore().Build<Lleap.Common.Configs.SharedConfigurations.IBaseFolders>();
                // The folder comes from the shared IBaseFolders configuration, not from a path
                // built inside this program.
                string nodeLogLocation = baseFolders.LogFolder;
                // The yyyy-MM stamp gives one file per calendar month, and runs within the same
                // month share it.
                string filePath = System.IO.Path.Combine(nodeLogLocation, "SimStore_" + DateTime.Now.ToString("yyyy-MM") + ".txt");


                // Make sure the directory exists
                if (!Directory.Exists(nodeLogLocation))
                {
                    try
                    {
                        Directory.CreateDirectory(nodeLogLocation);
                    }
                    catch (Exception)
                    {
                        // not that important to log!
                    }
                }

                //
                // If file doesn't exist - create or if existing - append new text
                //
                try
                {
                    // Appending keeps the lines of earlier runs in the same month; both branches
                    // return a writer positioned at the end of the file.
                    if (File.Exists(filePath))
                    {
                        logWriter = File.AppendText(filePath);
                    }
                    else
                    {
                        logWriter = File.CreateText(filePath);
                    }
                }
                catch (Exception)
                {
                    // not that important to log!
                }
            }


            // Write the string to the file.
            if (logWriter != null)
                logWriter.WriteLine(completeMessage);
                
            // Flushing after every line puts the text on disk at once, since this class never
            // closes the writer.
            if (logWriter != null)
                logWriter.Flush();
        }


        /// <summary>
        /// These kernel32 imports let a GUI process test whether it has a console window and create
        /// or release one.
        /// </summary>
        [DllImport(Kernel32_DllName)]
        private static extern bool AllocConsole();

        [DllImport(Kernel32_DllName)]
        private static extern bool FreeConsole();

        [DllImport(Kernel32_DllName)]
        private static extern IntPtr GetConsoleWindow();

        [DllImport(Kernel32_DllName)]
        private static extern int GetConsoleOutputCP();

        private const string Kernel32_DllName = "kernel32.dll";

        /// <summary>
        /// GetConsoleWindow returns a zero handle when the process has no console, which is what
        /// this compares against.
        /// </summary>
        public static bool HasConsole
        {
            get { return GetConsoleWindow() != IntPtr.Zero; }
        }

        /// <summary>
        /// Creates a new console instance if the process is not attached to a console already.
        /// </summary>
        public static void Show()
        {
            // A console is allocated only when none exists, because AllocConsole fails for a
            // process that already has one.
            if (HasConsole == false)
            {
                AllocConsole();
                // Console may still hold writers created before the console existed; they are
                // dropped so that later output reaches the new window.
                InvalidateOutAndError();
            }
        }

        private static void InvalidateOutAndError()
        {
            var type = typeof(Console);

            var backingHolderInfo = type.GetField("_out", BindingFlags.Static | BindingFlags.NonPublic);
            var backingErrorInfo = type.GetField("_error", BindingFlags.Static | BindingFlags.NonPublic);

            var initializeStdOutErrorMethodInfo = type.GetMethod("InitializeStdOutError", BindingFlags.Static | BindingFlags.NonPublic);

            // Clearing the private cached writers through reflection makes Console build fresh
            // ones, and the invoked initializer creates them against the console just allocated.
            backingHolderInfo.SetValue(null, null);
            backingErrorInfo.SetValue(null, null);
            initializeStdOutErrorMethodInfo.Invoke(null, new object[] { true });
        }

        private static void SetOutAndErrorNull()
        {
            // Anything written through Console after this is discarded instead of going to a
            // missing or closed console.
            Console.SetOut(TextWriter.Null);
            Console.SetError(TextWriter.Null);
        }

        /// <summary>
        /// WPF needs a single-threaded apartment on its UI thread, so this attribute has to stay on
        /// the entry point.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            //
            // Read language from registry
            //
            try
            {
                // GetValue returns the default en when the value is missing and null when the key
                // is missing, which the ?? also turns into en; any registry error is swallowed and
                // lang keeps en.
                lang = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\Laerdal Medical\" + "Laerdal Instructor Application\\Languages\\Instructor Application", "Selected", "en") as string ?? "en";
            }
            catch { }

            // Each argument is matched by prefix, and a later argument with the same prefix
            // overwrites an earlier one.
            foreach (var arg in Environment.GetCommandLineArgs())
            {
                if (arg.StartsWith("lang="))
                    lang = arg.Substring("lang=".Length);
                if (arg.StartsWith("product="))
                    productName = arg.Substring("product=".Length);
                // The invariant culture makes version=2.5 parse as 2.5 even where the machine uses
                // a comma decimal separator; a malformed value throws here, before the application
                // starts.
                if (arg.StartsWith("version="))
                    productVersion = double.Parse(arg.Substring("version=".Length), CultureInfo.InvariantCulture);
                if (arg.StartsWith("command="))
                    command = arg.Substring("command=".Length);
            }


            //
            // Register simbox log and init Device unique identifier
            //
            SimboxManager.RegisterLogWriteCallback(Log);
            // The log callback is registered first, so it is already in place when InitDeviceId
            // runs.
            SimboxManager.InitDeviceId(productName, productVersion);

            App app = new App();
            app.InitializeComponent();

            // Run blocks until the application shuts down; OnStartup runs inside it and decides
            // between a console command and the GUI.
            app.Run();


        }

        /// <summary>
        /// Synchronize, is the application running in native mode or sync mode
        /// </summary>
        public static bool IsSyncNeeded()
        {
            //
            // Setup result callbacks
            //
            List<string> syncResultList = null;     // results from these calls


            System.Threading.ManualResetEvent waiter = new System.Threading.ManualResetEvent(false);
            // Both callbacks store the list they receive and answer Yes; the list is checked after
            // the loop when SyncTick itself gives no verdict.
            SimboxManager.SyncStart((o) => { syncResultList = o; waiter.Set(); return SyncAnswer.Yes; },
                                    (o) => { syncResultList = o; waiter.Set(); return SyncAnswer.Yes; }
                                );

            //
            // Run the sync loop
            //
            List<string> removedScenarios;
            string syncInfo;
            int updateCount;
            // The two-second limit below is measured from here, across all SyncTick calls.
            DateTime startTime = DateTime.Now;
            while (true)
            {
                try
                {
                    // SyncTick is polled repeatedly, and its Result decides whether to poll again,
                    // return a verdict or fall through to the stored callback list.
                    Result res = SimboxManager.SyncTick(out updateCount, out syncInfo, out removedScenarios);
                    // WaitTimeout polls again at once until the 2-second check below gives up.
                    if (res == Result.WaitTimeout && (DateTime.Now - startTime).TotalSeconds <= 2)
                        continue;
                    else if (res == Result.UpdateAvailable)
                    {
                        Console.WriteLine("Result: Sync needed");
                        return true;
                    }
                    else if (res == Result.OK)
                    {
                        Console.WriteLine("Result: No sync needed");
                        return false;
                    }
                    else if (res != Result.DescriptionKeysUnavailable
                        && res != Result.OK && res != Result.WaitTimeout
                        && res != Result.UpdateAvailable)
                    {
                        // Any result not named in the condition above counts as a failure and is
                        // reported as no sync needed.
                        Console.WriteLine("Error: " + res.ToString());
                        return false;
                    }

                    // No answer from server within 2 seconds
                    if ((DateTime.Now - startTime).TotalSeconds > 2)
                    {
                        // Reached by a WaitTimeout or DescriptionKeysUnavailable result once more
                        // than two seconds have passed, so a late answer counts as no sync needed.
                        Console.WriteLine("Error: No answer from server in time");
                        return false;
                    }


                }
                catch (Exception e)
                {
                    Console.WriteLine("Error: "+e.ToString());
                    return false;
                }
                // Only DescriptionKeysUnavailable within the first two seconds reaches this break,
                // so the verdict then comes from whatever list a callback has stored.
                break;
            }

            // Did we get a list of scenarios?
            if (syncResultList != null && syncResultList.Count > 0)
            {
                // A non-empty list from either callback means there is something to sync; a null
                // or empty list means up to date.
                Console.WriteLine("Result: Sync needed");
                return true;
            }
            Console.WriteLine("Result: No sync needed");
            return false;
        }




        //
        // Exit event
        //
        protected override void OnExit(ExitEventArgs e)
        {            
            // The session-end event is waited for at most 3000 ms, so a slow event service cannot
            // hold up exit; AppEndCause is passed as its default value.
            LleapEventHubHandlerService.Instance(null).SendApplicationSessionEndEventAsync(default(AppEndCause)).Wait(3000);
            base.OnExit(e);
        }

        /// <summary>
        /// WPF suppress unhandler exceptions.
        /// </summary>
        private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // Handled is not set on the event arguments, so after the box is closed WPF continues
            // its usual unhandled-exception processing.
            MessageBox.Show("WPF Unhandled exception: " + e.Exception.ToString());
        }

		/// <summary>
		/// Console commands return before any window is created and end the process through
		/// Shutdown with an exit code; the culture and window setup further down applies only to
		/// the GUI path.
		/// </summary>
		protected override void OnStartup(StartupEventArgs e)
		{
			//
			// Command line operations, run without GUI
			//
			switch (command)
			{
				// Exit code 1 means a sync is needed and 0 means up to date, so a script can test
				// the code without parsing the printed text.
				case "isuptodate":
				{
					bool syncNeeded = IsSyncNeeded();
					Console.WriteLine(syncNeeded ? "Sync needed" : "Up to date");
					Application.Current.Shutdown(syncNeeded ? 1 : 0);
					return;
				}
				case "logout2020":
					// The logout outcome is not checked, so this command exits with 0 in every
					// case.
					SimStore2020Manager.Get().Logout();
					Application.Current.Shutdown(0);
					return;
				case "login2020":
				{
					bool loggedIn = SimStore2020Manager.Get().Login();
					Application.Current.Shutdown(loggedIn ? 0 : 1);
					return;
				}
				case "username2020":
					if (SimStore2020Manager.Get().IsLoggedIn)
					{
						// The display name is written without a newline, so a calling script can
						// take the whole output as the name.
						Console.Write(SimStore2020Manager.Get().GetUserDisplayName());
						Application.Current.Shutdown(0);
					}
					else
					{
						Console.Write("Not logged in");
						Application.Current.Shutdown(1);
					}
					return;
				case "sync2020":
				{
					// Starting at -1 makes the first progress report print, even one of 0 percent.
					int lastProgress = -1;
					Console.Write("Syncing...\n");
					SyncResult syncResult = SimStore2020Manager.Get().Sync(progress =>
					{
						if (progress.TotalProgressPercent != lastProgress)
						{
							lastProgress = progress.TotalProgressPercent;
							// The carriage return rewrites the same console line, and the trailing
							// spaces cover digits left by a longer earlier value.
							Console.Write(string.Format("\r{0} %    ", lastProgress));
						}
					});
					// Each error is printed by its ID on its own line; the exit code then follows
					// the overall Success flag.
					foreach (SyncError error in syncResult.Errors)
					{
						Console.WriteLine(error.ID.ToString());
					}
					Console.Write("Done!");
					Application.Current.Shutdown(syncResult.Success ? 0 : 1);
					return;
				}
				case "test2020":
				{
					// The login result is ignored, so the sync below runs whether or not the login
					// succeeded.
					SimStore2020Manager.Get().Login();
					int lastProgress2 = -1;
					Console.Write("Syncing...\n");
					SyncResult testResult = SimStore2020Manager.Get().Sync(progress =>
					{
						if (progress.TotalProgressPercent != lastProgress2)
						{
							lastProgress2 = progress.TotalProgressPercent;
							Console.Write(string.Format("\r{0} %    ", lastProgress2));
						}
					});
					foreach (SyncError error in testResult.Errors)
					{
						Console.WriteLine(error.ID.ToString());
					}
					Console.Write("Done!");
					Application.Current.Shutdown(testResult.Success ? 0 : 1);
					return;
				}
			}

			// lang must be a culture name the platform knows; an unknown name makes the
			// CultureInfo constructor throw before any window is shown.
			Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(lang);
			Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(lang);

			//
			// Set name on main ui thread
			//
			System.Threading.Thread.CurrentThread.Name = "UI thread";

			//
			// Dispatcher exception on main ui thread
			//
			this.DispatcherUnhandledException += new System.Windows.Threading.DispatcherUnhandledExceptionEventHandler(OnDispatcherUnhandledException);

            //
            // Init the config locators
            //
            Config.InitializeLocators();

			// The returned task is not awaited, so startup goes on while the session-start event
			// is still being sent.
			LleapEventHubHandlerService.Instance(Assembly.GetExecutingAssembly())
                                       .SendApplicationSessionStartEventAsync()
                                       .ConfigureAwait(true);

			//
			// Creare ViewModel
			//
			var optionsWindow = new OptionsWindow();
			var optionsViewModel = new OptionsViewModel();
			optionsWindow.DataContext = optionsViewModel;
			// The view model closes the window through this event rather than holding a reference
			// to it.
			optionsViewModel.RequestClose += (s, o) => { optionsWindow.Close(); };

			//
			// Start GUI and set as main windows
			//
			MainWindow = optionsWindow;

			optionsWindow.Closing += (s, c) =>
			{
			};

			optionsWindow.Loaded += (o, r) =>
			{
			};

			optionsWindow.Show();

			optionsWindow.BringIntoView();

			//
			// Synchronize repository automatically
			//
			if (command == "sync")
			{
				// The plain sync command starts the same synchronization the window offers, after
				// the window has been shown.
				optionsViewModel.SynchronizeCommand.Execute(null);
			}
		}
	}
}
