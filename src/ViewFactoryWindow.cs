/*
 * Builds views backed by a WPF window type. Create instantiates TWindow through its parameterless
 * constructor and wraps it in a private IView adapter that passes Show, ShowModal, Close,
 * activation and DataContext through to the window.
 */
using System;
using System.Windows;

namespace SimStore {
	public class ViewFactoryWindow<TWindow> : IViewFactory where TWindow : Window {
		public IView Create() {
			return new ViewWindow((TWindow)Activator.CreateInstance(typeof(TWindow)));
		}

		private class ViewWindow : IView {
			private TWindow window;

			public ViewWindow(TWindow window) {
				this.window = window;
			}
			public void Show() {
				window.Show();
			}
			public void ShowModal() {
				window.ShowDialog();
			}
			public void Close() {
				window.Close();
			}
			public void BringIntoView() {
				window.Activate();
				window.Focus();
			}
			public object DataContext {
				get { return window.DataContext; }
				set { window.DataContext = value; }
			}
		}
	}
}
