using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Win32;

using System.Diagnostics;

namespace SimStore.SimStore2020.UserInterface
{
  /// <summary>
  /// Interaction logic for SubscriptionEndedWindow.xaml
  /// </summary>
  public partial class SubscriptionEndedWindow : Window
  {
    protected SubscriptionEndedViewModel _viewModel;

    public SubscriptionEndedWindow()
    {
      InitializeComponent();
      _viewModel = new SubscriptionEndedViewModel(() => Close() );
      DataContext = _viewModel;
    }

    /// <summary>
    /// Opens the link in the external handler and marks the navigation handled so the window does
    /// not navigate itself. Failures are logged, not shown.
    /// </summary>
    private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
    {
      try
      {
        var uriToLaunch = e.Uri;

        // workaround for Windows bug: https://social.msdn.microsoft.com/Forums/en-US/326a35c0-4751-4d7b-8f37-20a95802f76a/default-pdf-browse-control-for-windows-10-chromeedge
        // And default PDF application in Windows 10 changed from Acrobat Reader to Edge, but 
        // there is a commatible mode, when similator pops some default PDF window, as too many
        // IE controls are running. So we need to force the reader to open it.
        if (e.Uri.AbsoluteUri.StartsWith("http", StringComparison.OrdinalIgnoreCase) && e.Uri.AbsoluteUri.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase))
        {
          // The pattern match fails when the key is missing or not an int, which keeps the
          // original URI. Only a major version of exactly 10 switches to the microsoft-edge:
          // protocol.
          if (Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "CurrentMajorVersionNumber", null) is int buildNumber && buildNumber == 10)
            uriToLaunch = new Uri("microsoft-edge:" + e.Uri.AbsoluteUri);
        }

        Process.Start(new ProcessStartInfo(uriToLaunch.AbsoluteUri));
        e.Handled = true;
      }
      catch (Exception ex)
      {
        Log.Error(ex, "Exception");
      }
    }

    private void NotNowButton_Click(object sender, RoutedEventArgs e)
    {
      Close();
    }

    private void GoSimStoreButon_Click(object sender, RoutedEventArgs e)
    {
      // Opens the store site in the default browser, then closes the dialog.
      Process.Start(new ProcessStartInfo(Constants.DEFAULT_SCENARIO_CLOUD_URL));
      Close();
    }
  }
}
