using System;
using System.Collections.Generic;
using UnityEngine;

namespace EldeVia.Storage {
	/// <summary>
	/// The interface for objects that can be stored by the StorageService
	/// </summary>
	public interface IStorable
	{
		/// <summary>
		/// Gets the name of the type that implements this interface.
		/// </summary>
		/// <returns>The type name.</returns>
		String GetTypeName (IStorageService service);

		/// <summary>
		/// Gets the storage keys.
		/// </summary>
		/// <returns>The storage keys.</returns>
		List<String> GetStorageKeys(IStorageService service);

		/// <summary>
		/// Gets state information about this object for storage.
		/// </summary>
		/// <returns>The state.</returns>
		Dictionary<String, System.Object> GetState (IStorageService service);

		/// <summary>
		/// Sets the state of this object based on persistent state information.
		/// </summary>
		/// <param name="state">State.</param>
		void SetState (IStorageService service, Dictionary<String, System.Object> state);
	}
}
