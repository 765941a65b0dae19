/*
 * Maps sync result codes to localized messages and registers the WPF-backed services and view
 * factories that other code fetches through ServiceLocator and ViewModelLocator.
 * InitializeLocators has to run before any GetService or CreateView call for these types. It binds
 * ContextDispatcher to the dispatcher of whichever thread calls it. The other classes are thin
 * adapters that forward their members to a Dispatcher, a file dialog or MessageBox.
 */
namespace SimStore
{
  using System;
  using System.IO;
  using System.Threading;
  using System.Windows;
  using System.Windows.Threading;
  using Simbox.Client;
  using SimStore.Properties;

  public class Config
  {
    /// <summary>
    /// Looks up a resource string named "Result" followed by the enum member name, so
    /// Result.SUCCESS gives the key ResultSUCCESS; a missing key or any exception during lookup
    /// yields UnknownErrorCode.
    /// </summary>
    public static string GetMessage(Result result)
    {
      try
      {
        return Resources.ResourceManager.GetString("Result" + result.ToString()) ?? Resources.UnknownErrorCode;
      }
      catch
      {
        return Resources.UnknownErrorCode;
      }
    }

    /// <summary>
    /// Each service is registered as a single instance created here.
    /// </summary>
    public static void InitializeLocators()
    {
      ServiceLocator.Instance.AddService<IMessageBoxService>(new MessageBoxService());
      ServiceLocator.Instance.AddService<IFileOpenService>(new FileOpenService());
      ServiceLocator.Instance.AddService<IFileSaveService>(new FileSaveService());
      // Dispatcher.CurrentDispatcher belongs to the calling thread, so IContext targets whichever
      // thread runs this method.
      ServiceLocator.Instance.AddService<IContext>(new ContextDispatcher(Dispatcher.CurrentDispatcher));
      // Each view factory ties a view model type to the WPF window class that CreateView builds
      // for it.
      ViewModelLocator.Instance.AddViewFactory<OptionsViewModel>(new ViewFactoryWindow<OptionsWindow>());
      ViewModelLocator.Instance.AddViewFactory<ProgressViewModel>(new ViewFactoryWindow<ProgressWindow>());
    }

  }

  /// <summary>
  /// Dispatcher synchronization context adapter.
  /// </summary>
  internal class ContextDispatcher : IContext
  {
    private Dispatcher dispatcher;

    public ContextDispatcher(Dispatcher dispatcher)
    {
      this.dispatcher = dispatcher;
    }

    public bool IsSynchronized
    {
      // True when the caller already runs on the dispatcher's thread, so callers can tell whether
      // they may touch UI objects directly.
      get { return this.dispatcher.Thread == Thread.CurrentThread; }
    }

    public void Invoke(Action action)
    {
      // Runs the action on the dispatcher thread and waits for it to finish.
      this.dispatcher.Invoke(action);
    }

    public void BeginInvoke(Action action)
    {
      // Queues the action at Normal priority and returns without waiting.
      this.dispatcher.BeginInvoke(DispatcherPriority.Normal, action);
    }
  }

  /// <summary>
  /// File open dialog service.
  /// </summary>
  internal class FileOpenService : IFileOpenService
  {
    #region Attributes
    /// <summary>
    /// One dialog per service instance, so FileName, Filter and InitialDirectory set before one
    /// ShowDialog carry over to the next.
    /// </summary>
    private Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
    #endregion Attributes

    #region Constructors
    public FileOpenService()
    {
      // Makes the dialog refuse names of files that do not exist.
      dialog.CheckFileExists = true;
    }
    #endregion Constructors

    #region IFileOpenService properties

    public string FileName
    {
      get { return dialog.FileName; }
      set { dialog.FileName = value; }
    }

    public string Filter
    {
      get { return dialog.Filter; }
      set { dialog.Filter = value; }
    }

    public string InitialDirectory
    {
      get { return dialog.InitialDirectory; }
      set { dialog.InitialDirectory = value; }
    }
    #endregion IFileOpenService properties

    #region IFileOpenService methods
    public bool? ShowDialog()
    {
      // Returns true when the user confirms a file and false on cancel; the chosen path is then in
      // FileName.
      return dialog.ShowDialog();
    }
    #endregion IFileOpenService methods
  }

  /// <summary>
  /// File save service adapter.
  /// </summary>
  internal class FileSaveService : IFileSaveService
  {
    /// <summary>
    /// Same single-dialog arrangement as FileOpenService, with DefaultExt added.
    /// </summary>
    private Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog();

    public string DefaultExt
    {
      get { return dialog.DefaultExt; }
      set { dialog.DefaultExt = value; }
    }

    public string FileName
    {
      get { return dialog.FileName; }
      set { dialog.FileName = value; }
    }
    public string Filter
    {
      get { return dialog.Filter; }
      set { dialog.Filter = value; }
    }
    public string InitialDirectory
    {
      get { return dialog.InitialDirectory; }
      set { dialog.InitialDirectory = value; }
    }
    public bool? ShowDialog()
    {
      return dialog.ShowDialog();
    }
  }

  /// <summary>
  /// Message box service adapter.
  /// </summary>
  internal class MessageBoxService : IMessageBoxService
  {
    public MessageBoxResult Show(string text, string caption, MessageBoxButton buttons, MessageBoxImage image)
    {
      return MessageBox.Show(text, caption, buttons, image);
    }
  }
}
