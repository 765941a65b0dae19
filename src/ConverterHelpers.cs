/*
 * Turns a bound value into a bool according to its runtime type; value must not be null, and types
 * not listed here give false.
 */
namespace SimStore {
	public static class ConverterHelpers {
		public static bool ToBool(object value) {
			bool result = false;
			if (value.GetType() == typeof(string)) {
				result = (!string.IsNullOrEmpty((string)value));
			}
			if (value.GetType() == typeof(uint)) {
				result = ((uint)value != 0);
			}
			else if (value.GetType() == typeof(int)) {
				result = ((int)value > 0);
			}
			else if (value.GetType() == typeof(bool)) {
				result = (bool)value;
			}else if (value.GetType() == typeof(double)) {
				// The sign rules differ by type: an int needs to be above 0, but a double of 0.0
				// counts as true and only negatives are false.
				result = (double) value >= 0;
			}
			return result;
		}
	}
}
