namespace SimStore
{
  using System.Windows;
  using System.Windows.Controls.Primitives;
  using System.Windows.Input;

  /// <summary>
  /// Interaction logic for ProgressWindow.xaml.
  /// </summary>
  public partial class ProgressWindow : Window
  {
    public ProgressWindow()
    {
      this.InitializeComponent();
      this.ListBox1.ItemContainerGenerator.ItemsChanged += this.ItemContainerGenerator_ItemsChanged;
    }

    /// <summary>
    /// Each row replacement in the view model fires this event, which keeps the selected row
    /// centred.
    /// </summary>
    private void ItemContainerGenerator_ItemsChanged( object sender, ItemsChangedEventArgs e)
    {
      this.ListBox1.ScrollIntoViewCentered(this.ListBox1.SelectedItem);
    }

    /// <summary>
    /// Enable dragging of the window when the user clicks anywhere inside it.
    /// </summary>
    /// <param name="sender">Sender.</param>
    /// <param name="e">Event arguments.</param>
    private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      // This handler is wired to the left-button-down event, which is the state DragMove requires.
      this.DragMove();
    }
  }
}
