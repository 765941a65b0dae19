/*
 * Maps each view-model type to the factory that builds its view, shared through Instance;
 * OptionsViewModel uses it to create the ProgressViewModel window. Registering again replaces the
 * factory.
 */
using System;
using System.Collections.Generic;

namespace SimStore {
	public class ViewModelLocator {
		private readonly Dictionary<Type, IViewFactory> map;
		private readonly Object mapLock;
		public static readonly ViewModelLocator Instance = new ViewModelLocator();

		private ViewModelLocator() {
			map = new Dictionary<Type, IViewFactory>();
			mapLock = new Object();
		}

		public void AddViewFactory<TViewModel>(IViewFactory factory) where TViewModel : NotifyPropertyChangedBase {
			lock (mapLock) {
				map[typeof(TViewModel)] = factory;
			}
		}
		public IView CreateView<TViewModel>() where TViewModel : NotifyPropertyChangedBase {
			IViewFactory factory;
			lock (mapLock) {
				map.TryGetValue(typeof(TViewModel), out factory);
			}
			// If no factory was registered for TViewModel, factory stays null and this call throws
			// NullReferenceException, so AddViewFactory must run first.
			return factory.Create();
		}
	}
}
