/*
 * Reminder window shown for either an offline or a subscription nag, driven by a remaining-days
 * string and a nag type. The view model picks which background panels show from those two values;
 * Connect swaps them for a connection panel, runs the injected sync callback, and reports the
 * result as status text. Close then either dismisses the window on success or restores the
 * original nag panels.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;

namespace SimStore.SimStore2020.UserInterface
{
  /// <summary>
  /// Interaction logic for SubscriptionReminder.xaml
  /// </summary>
  public partial class SubscriptionReminder : System.Windows.Window
  {
    private SubscriptionReminderViewModel _viewModel;
    protected Action<Action<int>, Action> _syncCallback;

    public SubscriptionReminder(Action<Action<int>, Action> syncCallback, string noOfRemainingDays = "", string nagType = "")
    {
      InitializeComponent();
      _syncCallback = syncCallback;
      _viewModel = new SubscriptionReminderViewModel(() => Close());
      DataContext = _viewModel;
      InitViewModel(noOfRemainingDays, nagType);
    }

    private void InitViewModel(string noOfRemainingDays, string nagType)
    {
      _viewModel.RemainingDays = noOfRemainingDays;
      _viewModel.NagTypeWindow = nagType;
      _viewModel.NotNowVisibility = true;

      _viewModel.ConnectionVisibility = false;
      // RemainingDays must be set first, since panel selection parses it as an integer.
      _viewModel.setBackgroundStacksVisibilityOff(nagType);
    }

    private void NotNowButton_Click(object sender, RoutedEventArgs e)
    {
      Close();
    }

    private void GoSimStoreButon_Click(object sender, RoutedEventArgs e)
    {
      Process.Start(new ProcessStartInfo(Constants.DEFAULT_SCENARIO_CLOUD_URL));
      Close();
    }

    private void CloseButton_Click(object sender, RoutedEventArgs e)
    {
      // ConnectSuccess starts true in the view model, so this closes outright if no connection
      // attempt has failed yet.
      if (_viewModel.ConnectSuccess == true)
      {
        Close();
      }
      else
      {
        _viewModel.NotNowVisibility = true;
        _viewModel.setBackgroundStacksVisibilityOff(_viewModel.NagTypeWindow);
        _viewModel.ConnectionVisibility = false;
      }

    }

    private void ConnectButton_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        _viewModel.setBackgroundStacksVisibilityOff("");
        _viewModel.ConnectionVisibility = true;
        _viewModel.NotNowVisibility = false;
        _viewModel.ConnStatusText = "Looking for connection...";
        // The progress value is ignored; any report just moves the status to the verifying step.
        // Success needs a login and no remaining offline countdown.
        _syncCallback.Invoke((p) => { _viewModel.ConnStatusText = "Verifying account..."; }, () =>
          {
            var manager = SimStore2020Manager.Get();
            Dispatcher.Invoke(() =>
            {
              _viewModel.ConnectSuccess = manager.IsLoggedIn && (manager.GetOfflineRemainingDays() == null);
              if (_viewModel.ConnectSuccess)
              {
                _viewModel.ConnStatusText = "Your subscription is verified. All scenarios are now available to use.";
              }
              else
              {
                _viewModel.ConnStatusText = "Unable to connect to internet...";
              }
            });
          });
      }
      catch
      {
        // Only exceptions thrown while starting the callback land here; the nag panels come back
        // as they were.
        _viewModel.ConnectSuccess = false;
        _viewModel.ConnectionVisibility = false;
        _viewModel.NotNowVisibility = true;
        _viewModel.setBackgroundStacksVisibilityOff(_viewModel.NagTypeWindow);
      }
    }
  }
}
