namespace SimStore
{
  using System;
  using System.Windows;

  /// <summary>
  /// Options window.
  /// </summary>
  public partial class OptionsWindow: Window
  {
    /// <summary>
    /// Constructor for the OptionsWindow.
    /// </summary>
    public OptionsWindow()
    {
      // This window is not visible yet, so the loop below never picks it as its own owner.
      this.InitializeComponent();

      // Try to find the non-hidden window handle that is closest to the end of
      // the window stack, and set that as the owner of this dialog.
      for (int idx = 0; idx < Application.Current.Windows.Count; ++idx)
      {
        // Iterate backwards over the window list.
        Window appWindow = Application.Current.Windows[Application.Current.Windows.Count - 1 - idx];
        // A failure while checking one window is logged and the loop moves on to the next one.
        try
        {
          // If the window is visible, then it's fine to make the options window a child of it.
          if (appWindow.IsVisible)
          {
            this.Owner = appWindow;
            // ...and now we're done.
            break;
          }
        }
        catch (Exception ex)
        {
          Log.Error(ex.ToString());
        }
      }
    }

    /// <summary>
    /// Enable dragging of the window when the user clicks anywhere inside it.
    /// </summary>
    /// <param name="sender">Sender.</param>
    /// <param name="e">Event arguments.</param>
    private void Window_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
      // This handler is wired to the left-button-down event, which is the state DragMove requires.
      this.DragMove();
    }
  }
}
