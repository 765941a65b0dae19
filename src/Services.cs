using System;
using System.Windows;

namespace SimStore {
	/// <summary>
	/// Shows a message box; Config.InitializeLocators registers the WPF one.
	/// </summary>
	public interface IMessageBoxService {
		MessageBoxResult Show(string text, string caption, MessageBoxButton buttons, MessageBoxImage image);
	}

	/// <summary>
	/// Asks the user for a file to open.
	/// </summary>
	public interface IFileOpenService {
		string FileName { get; set; }
		string Filter { get; set; }
		string InitialDirectory { get; set; }
		bool? ShowDialog();
	}

	/// <summary>
	/// Asks the user where to save a file.
	/// </summary>
	public interface IFileSaveService {
		string DefaultExt { get; set; }
		string FileName { get; set; }
		string Filter { get; set; }
		string InitialDirectory { get; set; }
		bool? ShowDialog();
	}

	/// <summary>
	/// The thread context that view models hand work to.
	/// </summary>
	public interface IContext {
		bool IsSynchronized { get; }
		void Invoke(Action action);
		void BeginInvoke(Action action);
	}

	/// <summary>
	/// A window as the view models see it.
	/// </summary>
	public interface IView {
		void Show();
		void ShowModal();
		void Close();
		void BringIntoView();
		object DataContext { get; set; }
	}

	/// <summary>
	/// Creates the view registered for a view model.
	/// </summary>
	public interface IViewFactory {
		IView Create();
	}
}
