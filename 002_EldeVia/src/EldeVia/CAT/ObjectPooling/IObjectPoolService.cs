using System.Collections.Generic;
using UnityEngine;

namespace EldeVia.CAT.ObjectPooling {
	/// <summary>
	/// Not public, so only this assembly sees it. Pools are keyed by name: Acquire, Return and
	/// DestroyPool take the same name given to CreatePool, and HasPool tests a name first.
	/// minPoolSize and maxPoolSize set the bounds for each pool. The binding argument of both
	/// Acquire overloads defaults to null, and the list overloads act on several objects at once.
	/// </summary>
	interface IObjectPoolService : IService {
		/// <summary>
		/// Gets a pool of a specific type.
		/// </summary>
		/// <returns>The pool.</returns>
		/// <param name="name">Name.</param>
		ObjectPool GetPool(string name);

		/// <summary>
		/// Determines if we have a pool of a specified type.
		/// </summary>
		/// <returns><c>true</c> if has pool the specified name; otherwise, <c>false</c>.</returns>
		/// <param name="name">Name.</param>
		bool HasPool(string name);

		/// <summary>
		/// Creates the pool.
		/// </summary>
		/// <returns>The pool.</returns>
		/// <param name="name">Type of pool to create</param>
		/// <param name="prefab">Prefab to instantiate</param>
		/// <param name="minPoolSize">Minimum pool size</param>
		/// <param name="maxPoolSize">Maximum pool size</param>
		ObjectPool CreatePool(string name, GameObject prefab, int minPoolSize, int maxPoolSize);

		/// <summary>
		/// Destroys a pool, clean it out
		/// </summary>
		/// <param name="name">Name.</param>
		void DestroyPool(string name);

		/// <summary>
		/// Aquire and object from the specified pool.
		/// </summary>
		/// <returns>The aquire.</returns>
		/// <param name="name">Name.</param>
		/// <param name="newTransformParent">New transform parent.</param>
		/// <param name="binding">Binding.</param>
		GameObject Acquire(string name, Transform newTransformParent, CATContext binding = null);

		/// <summary>
		/// Aquire a list of objects from the specified pool.
		/// </summary>
		/// <returns>The aquire.</returns>
		/// <param name="name">Name.</param>
		/// <param name="count">Count.</param>
		/// <param name="newTransformParent">New transform parent.</param>
		/// <param name="binding">Binding.</param>
		List<GameObject> Acquire(string name, int count, Transform newTransformParent, CATContext binding = null);

		/// <summary>
		/// Return an object to its Pool.
		/// </summary>
		/// <param name="name">Name.</param>
		/// <param name="item">Item.</param>
		void Return(string name, GameObject item);

		/// <summary>
		/// Returns a list if objects to the specified pool.
		/// </summary>
		/// <param name="name">Name.</param>
		/// <param name="items">Items.</param>
		void Return(string name, List<GameObject> items);
	}
}
