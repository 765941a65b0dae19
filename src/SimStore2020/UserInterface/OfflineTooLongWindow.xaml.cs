/*
 * Window that prompts the user to reconnect after being offline too long; Connect hands the
 * injected sync callback a progress reporter and a completion action, and the window closes itself
 * only once the manager reports a login with no offline countdown left.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace SimStore.SimStore2020.UserInterface
{
  /// <summary>
  /// Interaction logic for OfflineTooLongWindow.xaml
  /// </summary>
  public partial class OfflineTooLongWindow : Window
  {
    protected Action<Action<int>, Action> _syncCallback;
    protected OfflineTooLongViewModel _viewModel;

    public OfflineTooLongWindow(Action<Action<int>, Action> syncCallback)
    {
      InitializeComponent();
      _syncCallback = syncCallback;
      _viewModel = new OfflineTooLongViewModel(() => Close());
      DataContext = _viewModel;
    }

    private void ConnectButton_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        _viewModel.SyncProgress = null;
        _viewModel.ConnectInProgress = true;
        // The progress number is shown as plain text; the completion action is marshalled onto the
        // window's dispatcher before touching bound state or closing.
        _syncCallback.Invoke((p) => { _viewModel.SyncProgress = p.ToString(); }, () =>
        {
          var manager = SimStore2020Manager.Get();
          Dispatcher.Invoke(()=>
          {
            _viewModel.ConnectSuccess = manager.IsLoggedIn && (manager.GetOfflineRemainingDays() == null);
            _viewModel.ConnectInProgress = false;
            if (_viewModel.ConnectSuccess)
              Close();
          });
        });
      }
      catch 
      {
        _viewModel.ConnectInProgress = false;
        _viewModel.ConnectSuccess = false;
      }
    }

    private void NotNowButton_Click(object sender, RoutedEventArgs e)
    {
      Close();
    }
  }
}
