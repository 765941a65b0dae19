/*
 * Process-wide registry, shared through Instance, that maps a type to one implementation.
 * Registering a type again replaces the earlier object, and GetService returns null when the type
 * is unregistered. Both calls lock the same object.
 */
using System;
using System.Collections.Generic;

namespace SimStore {
	public class ServiceLocator {
		public static readonly ServiceLocator Instance = new ServiceLocator();

		private readonly Dictionary<Type, Object> map;
		private readonly Object mapLock;

		private ServiceLocator() {
			map = new Dictionary<Type, Object>();
			mapLock = new Object();
		}

		public void AddService<T>(T implementation) where T : class {
			lock (mapLock) {
				map[typeof(T)] = implementation;
			}
		}
		public T GetService<T>() where T : class {
			Object implementation;
			lock (mapLock) {
				map.TryGetValue(typeof(T), out implementation);
			}
			return implementation as T;
		}
	}
}
