/*
 * Bindable state for the subscription reminder window: a set of visibility flags for its
 * background panels, connection status text, remaining-days values and a close callback.
 * setBackgroundStacksVisibilityOff is the one piece of logic; it clears every panel flag, then
 * turns on the panels that fit the nag type and day count, and the window calls it on open, when a
 * connection attempt starts and when returning from one.
 */
using System;
using System.Windows;

namespace SimStore.SimStore2020.UserInterface
{
  class SubscriptionReminderViewModel : ViewModelBase
  {
    private bool _offlineVisibility = false;
    private bool _subscriptionVisibility = false;
    private bool _subscriptionCountdownVisibility = false;
    private bool _subscriptionCommonVisibility = false;
    private bool _subscriptionRenewVisibility = false;
    private bool _subscriptionLastDaysVisibility = false;
    private bool _connectionVisibility = false;
    private bool _connectVisibility = false;
    private bool _notNowVisibility = false;
    private bool _offlineTooLongVisibility = false;
    /// <summary>
    /// Nag type the window was opened with, kept so the panels can be rebuilt after a connection
    /// attempt; its setter raises no change notification.
    /// </summary>
    private string _nagTypeWindow = "";
    private string _connStatusText = "";
    /// <summary>
    /// Starts true so that closing before any connection attempt dismisses the window.
    /// </summary>
    private bool _connectSuccess = true;
    private Action _requestClose;
    /// <summary>
    /// Held as text but parsed as an integer on every panel refresh, so it must contain a valid int
    /// by then.
    /// </summary>
    private string _remainingDays = "";
    /// <summary>
    /// Only assigned on the last two days; otherwise it keeps whatever was set before.
    /// </summary>
    private string _remainingTxt = "";

    [System.Reflection.Obfuscation(Exclude = true)]
    public String NagTypeWindow
    {
      get { return _nagTypeWindow; }
      set { _nagTypeWindow = value; }
    }

    [System.Reflection.Obfuscation(Exclude = true)]
    public bool OfflineVisibility
    {
      get { return _offlineVisibility; }
      set { _offlineVisibility = value; OnPropertyChanged(() => OfflineVisibility); }
    }

    [System.Reflection.Obfuscation(Exclude = true)]
    public bool SubscriptionVisibility
    {
      get { return _subscriptionVisibility; }
      set { _subscriptionVisibility = value; OnPropertyChanged(() => SubscriptionVisibility); }
    }

    [System.Reflection.Obfuscation(Exclude = true)]
    public bool SubscriptionCountdownVisibility
    {
      get { return _subscriptionCountdownVisibility; }
      set { _subscriptionCountdownVisibility = value; OnPropertyChanged(() => SubscriptionCountdownVisibility); }
    }

    [System.Reflection.Obfuscation(Exclude = true)]
    public bool SubscriptionCommonVisibility
    {
      get { return _subscriptionCommonVisibility; }
      set { _subscriptionCommonVisibility = value; OnPropertyChanged(() => SubscriptionCommonVisibility); }
    }

    [System.Reflection.Obfuscation(Exclude = true)]
    public bool SubscriptionRenewVisibility
    {
      get { return _subscriptionRenewVisibility; }
      set { _subscriptionRenewVisibility = value; OnPropertyChanged(() => SubscriptionRenewVisibility); }
    }

    [System.Reflection.Obfuscation(Exclude = true)]
    public bool SubscriptionLastDaysVisibility
    {
      get { return _subscriptionLastDaysVisibility; }
      set { _subscriptionLastDaysVisibility = value; OnPropertyChanged(() => SubscriptionLastDaysVisibility); }
    }


    [System.Reflection.Obfuscation(Exclude = true)]
    public bool ConnectionVisibility
    {
      get { return _connectionVisibility; }
      set { _connectionVisibility = value; OnPropertyChanged(() => ConnectionVisibility); }
    }

    [System.Reflection.Obfuscation(Exclude = true)]
    public bool ConnectVisibility
    {
      get { return _connectVisibility; }
      set { _connectVisibility = value; OnPropertyChanged(() => ConnectVisibility); }
    }

    [System.Reflection.Obfuscation(Exclude = true)]
    public bool NotNowVisibility
    {
      get { return _notNowVisibility; }
      set { _notNowVisibility = value; OnPropertyChanged(() => NotNowVisibility); }
    }

    [System.Reflection.Obfuscation(Exclude = true)]
    public string ConnStatusText
    {
      get { return _connStatusText; }
      set { _connStatusText = value; OnPropertyChanged(() => ConnStatusText); }
    }


    [System.Reflection.Obfuscation(Exclude = true)]
    public bool OfflineTooLongVisibility
    {
      get { return _offlineTooLongVisibility; }
      set { _offlineTooLongVisibility = value; OnPropertyChanged(() => OfflineTooLongVisibility); }
    }

    [System.Reflection.Obfuscation(Exclude = true)]
    public bool ConnectSuccess
    {
      get { return _connectSuccess; }
      set { _connectSuccess = value; OnPropertyChanged(() => ConnectSuccess); }
    }

    [System.Reflection.Obfuscation(Exclude = true)]
    public Action RequestClose
    {
      get { return _requestClose; }
      set { _requestClose = value; }
    }

    [System.Reflection.Obfuscation(Exclude = true)]
    public string RemainingDays
    {
      get { return _remainingDays; }
      set { _remainingDays = value; OnPropertyChanged(() => RemainingDays); }
    }

    [System.Reflection.Obfuscation(Exclude = true)]
    public string RemainingTxt
    {
      get { return _remainingTxt; }
      set { _remainingTxt = value; OnPropertyChanged(() => RemainingTxt); }
    }


    public void setBackgroundStacksVisibilityOff(string nagType = "")
    {
      // Int32.Parse throws on text that is not an integer, before any flag has been reset.
      int remainingDays = Int32.Parse(_remainingDays);
      // Connection and Not Now flags are left alone here; callers set those themselves.
      OfflineVisibility = false;
      OfflineTooLongVisibility = false;
      SubscriptionVisibility = false;
      ConnectVisibility = false;
      SubscriptionLastDaysVisibility = false;
      SubscriptionCommonVisibility = false;
      SubscriptionCountdownVisibility = false;
      SubscriptionRenewVisibility = false;


      if (nagType == Constants.OFFLINE_NAG)
      {
        SubscriptionVisibility = false;
        // Days above GRACE_PERIOD_MIN up to and including GRACE_PERIOD_MAX pick the too-long
        // panel; any other count gets the plain offline panel. The connect button shows in both
        // cases.
        if (remainingDays <= Constants.GRACE_PERIOD_MAX && remainingDays > Constants.GRACE_PERIOD_MIN)
        {
          OfflineTooLongVisibility = true;
        }
        else
          OfflineVisibility = true;
        ConnectVisibility = true;
      }
      else if (nagType == Constants.SUBSCRIPTION_NAG)
      {
        // The renew panel shows for every subscription nag, whatever the day count.
        SubscriptionRenewVisibility = true;
        OfflineVisibility = false;
        // From 0 to 10 days a countdown shows with the common panel; e.g. 5 days gives renew,
        // common and countdown.
        if (remainingDays <= 10 && remainingDays >= 0)
        {
          SubscriptionCommonVisibility = true;
          SubscriptionCountdownVisibility = true;
          // At 1 or 0 days the countdown is swapped for the last-days panel and RemainingTxt names
          // tomorrow or today; e.g. 1 day gives renew, common and last-days.
          if (remainingDays == 1)
          {
            SubscriptionCountdownVisibility = false;
            SubscriptionLastDaysVisibility = true;

            RemainingTxt = Properties.Resources.License_Expires_Tomorrow;
          }
          if (remainingDays == 0)
          {
            SubscriptionCountdownVisibility = false;
            SubscriptionLastDaysVisibility = true;

            RemainingTxt = Properties.Resources.License_Expires_Today;
            return;
          }
        }
        else
        {
          // More than 10 days, or a negative count, shows the general subscription panel next to
          // renew, e.g. 12 days.
          SubscriptionLastDaysVisibility = false;
          SubscriptionCommonVisibility = false;
          SubscriptionCountdownVisibility = false;
          SubscriptionVisibility = true;
         
          return;
        }
      }
      else
      {
        // Any other nag type, including the empty string used while connecting, leaves every
        // background panel hidden.
        OfflineVisibility = false;
        OfflineTooLongVisibility = false;
        SubscriptionVisibility = false;
        ConnectVisibility = false;
      }
    }


    public SubscriptionReminderViewModel(Action closeRequest)
    {
      RequestClose = closeRequest;
    }
  }
}
