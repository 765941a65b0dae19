/*
 * Bindable state for the offline-too-long prompt, each property raising change notifications: a
 * running flag, a success flag that starts true so no failure shows before a first attempt, a
 * progress text, and a close callback from the owning window.
 */
using System;

namespace SimStore.SimStore2020.UserInterface
{
  public class OfflineTooLongViewModel : ViewModelBase
  {
    public Action RequestClose { get; set; }

    bool _ConnectInProgress = false;
    public bool ConnectInProgress
    {
      get { return _ConnectInProgress; }
      set { _ConnectInProgress = value; OnPropertyChanged(() => ConnectInProgress); }
    }

    bool _ConnectSuccess = true;
    public bool ConnectSuccess
    {
      get { return _ConnectSuccess; }
      set { _ConnectSuccess = value; OnPropertyChanged(() => ConnectSuccess); }
    }

    string _SyncProgress;
    public string SyncProgress
    {
      get { return _SyncProgress; }
      set { _SyncProgress = value; OnPropertyChanged(() => SyncProgress); }
    }

    public OfflineTooLongViewModel(Action closeRequest)
    {
      RequestClose = closeRequest;
    }
  }
}
