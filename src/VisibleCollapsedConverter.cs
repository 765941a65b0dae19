/*
 * WPF value converter that turns a bound value into Visible or Collapsed using the truth rules of
 * ConverterHelpers.ToBool. A parameter reading "negate", in any letter case, inverts the result.
 * ConvertBack throws, so it serves one-way bindings.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace SimStore {
	[ValueConversion(typeof(object), typeof(Visibility))]
	public class VisibleCollapsedConverter : IValueConverter {
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
			var toBool = ConverterHelpers.ToBool(value);
			if (parameter != null && parameter.ToString() != null && parameter.ToString().ToLowerInvariant() == "negate") {
				toBool = !toBool;
			}
			// Collapsed removes the element from layout, unlike Hidden, which keeps its space.
			return toBool ? Visibility.Visible : Visibility.Collapsed;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
			throw new NotImplementedException();
		}
	}
}
