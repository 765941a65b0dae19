/*
 * Holds the close callback for the subscription-ended window; it adds no bindable properties.
 */
using System;

namespace SimStore.SimStore2020.UserInterface
{
  public class SubscriptionEndedViewModel : ViewModelBase
  {
    public Action RequestClose { get; set; }

    public SubscriptionEndedViewModel(Action closeRequest)
    {
      RequestClose = closeRequest;
    }
  }
}
