/*
 * Base class that raises PropertyChanged with a name taken from a lambda such as () =>
 * LastSynchronization, so subclasses avoid string literals. GetPropertyName reads the member from
 * the lambda body, and OnPropertyChanged copies the event delegate to a local before invoking it.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;

namespace SimStore {
	public class NotifyPropertyChangedBase : INotifyPropertyChanged {
		protected virtual void OnPropertyChanged<T>(Expression<Func<T>> property) {
			var propertyName = GetPropertyName(property);
			var handler = PropertyChanged;
			if (handler != null) {
				handler(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		public static string GetPropertyName<T>(Expression<Func<T>> property) {
			var lambda = (LambdaExpression)property;
			// A lambda body that is not a member access, such as () => a + b, throws
			// InvalidCastException here. A field access passes this cast but fails the
			// PropertyInfo check below.
			var memberExpression = (MemberExpression)lambda.Body;
			// is property
			PropertyInfo propertyinfo;
			if ((propertyinfo = memberExpression.Member as PropertyInfo) == null) {
				throw new ArgumentException("The lambda expression 'property' should point to a valid Property");
			}
			return propertyinfo.Name;
		}

		public event PropertyChangedEventHandler PropertyChanged;
	}
}
