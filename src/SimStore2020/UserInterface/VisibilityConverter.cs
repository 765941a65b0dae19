/*
 * Maps a bound value to Visible or Collapsed for one-way bindings: true or a non-empty string
 * means visible, while null, false, empty strings and any other type mean collapsed.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace SimStore.SimStore2020.UserInterface
{
  public class VisibilityConverter : IValueConverter
  {
    public Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
    {
      bool boolValue = false;

      // A parameter starting with "neg" in any case flips the result; e.g. an empty string with
      // "Negate" gives Visible.
      bool negative = ( parameter != null) && parameter.ToString().ToLower().StartsWith("neg");

      if (value == null)
        boolValue = false;
      else if (value is bool)
      {
        boolValue = (bool)value;

      }
      else if (value is string)
      {
        boolValue = !(string.IsNullOrEmpty((value as string)));
      }

      if (negative == false)
      {
        return boolValue ? Visibility.Visible : Visibility.Collapsed;
      }
      else
      {
        return boolValue ? Visibility.Collapsed : Visibility.Visible;
      }
    }

    public Object ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
    {
      throw new NotSupportedException();
    }
  }

}
