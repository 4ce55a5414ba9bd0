using System;
using System.Collections.Generic;
using UnityEngine;

namespace EldeVia.Storage {
	/// <summary>
	/// Every operation returns a Deferred. Load and LoadList accept only IStorable types and find
	/// items by a key list. By default Load uses no target object, no instantiation and no parent.
	/// </summary>
	public interface IStorageService : IService {


		/// <summary>
		/// Save the specified storable item.
		/// </summary>
		/// <param name="item">Item.</param>
		Deferred Save(IStorable item);


		/// <summary>
		/// Load the storable item that matches the given keys.
		/// </summary>
		/// <param name="keys">Keys.</param>
		/// <param name="into">Into.</param>
		/// <param name="instantiate">Instantiate.</param>
		/// <param name="parent">Parent.</param>
		Deferred Load<T>(List<String> keys, GameObject into = null, Boolean instantiate = false, Transform parent = null) where T : IStorable;

		/// <summary>
		/// Delete the specified storable item.
		/// </summary>
		/// <param name="item">Item.</param>
		Deferred Delete(IStorable item);

		/// <summary>
		/// Load items that match the given keys.
		/// </summary>
		/// <param name="keys"></param>
		/// <param name="template"></param>
		/// <param name="parent"></param>
		/// <typeparam name="T"></typeparam>
		Deferred LoadList<T>(List<String> keys, GameObject template = null, Transform parent = null) where T : IStorable;


		/// <summary>
		/// Update an item from a list.
		/// </summary>
		/// <param name="item">Item.</param>
		Deferred UpdateListItem(IStorable item);


		/// <summary>
		/// Delete item from a list.
		/// </summary>
		/// <param name="item">Item.</param>
		Deferred DeleteListItem(IStorable item);
	}
}
