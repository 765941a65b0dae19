/*
 * Adapts delegates to WPF's ICommand: Execute forwards to the action, and CanExecute forwards to
 * the optional predicate, returning true when none was given. CanExecuteChanged subscribes to
 * CommandManager.RequerySuggested, so WPF requeries these commands on its own triggers instead of
 * on explicit notifications.
 */
using System;
using System.Windows.Input;

namespace SimStore {
	public class RelayCommand : ICommand {
		readonly Action<object> _execute;
		readonly Predicate<object> _canExecute;

		public RelayCommand(Action<object> execute)
			: this(execute, null) {
		}

		public RelayCommand(Action<object> execute, Predicate<object> canExecute) {
			// execute is required, while canExecute may be null.
			if (execute == null)
				throw new ArgumentNullException("execute");

			_execute = execute;
			_canExecute = canExecute;
		}

		[System.Diagnostics.DebuggerStepThrough]
		public bool CanExecute(object parameter) {
			return _canExecute == null ? true : _canExecute(parameter);
		}


		public event EventHandler CanExecuteChanged {
			add { CommandManager.RequerySuggested += value; }
			remove { CommandManager.RequerySuggested -= value; }
		}

		public void Execute(object parameter) {
			_execute(parameter);
		}
	}
}
