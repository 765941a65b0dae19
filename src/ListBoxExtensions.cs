/*
 * Scrolls a ListBox so an item ends up centered. It finds the item's container and climbs to the
 * enclosing ScrollContentPresenter. It then calls BringIntoView with a rectangle grown around the
 * item to the viewport's size.
 */
namespace SimStore
{
  using System;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Media;

  public static class ListBoxExtensions
  {
    public static void ScrollIntoViewCentered(  this ListBox listBox, object item)
    {
      FrameworkElement container = listBox.ItemContainerGenerator.
          ContainerFromItem(item) as FrameworkElement;
      // An item without a generated container is left alone.
      if (container != null)
      {
        Rect bounds = new Rect(new Point(), container.RenderSize);
        FrameworkElement parent = container;
        do
        {
          parent = VisualTreeHelper.GetParent(parent) as FrameworkElement;
        } while (parent != null && listBox != parent && !(parent is ScrollContentPresenter));

        if (parent != null)
        {
          // A 300-high viewport and a 20-high item grow the rectangle 140 above and below.
          bounds.Inflate(Math.Max((parent.ActualWidth - bounds.Width) / 2, 0),
              Math.Max((parent.ActualHeight - bounds.Height) / 2, 0));
        }

        container.BringIntoView(bounds);
      }
    }
  }
}
