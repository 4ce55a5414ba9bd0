using System.Collections.Generic;
using UnityEngine;


namespace EldeVia.Name {
	/// <summary>
	/// GetByName and GetByTag return every match as a list, while FirstByName and FirstByTag return
	/// a single object. Register and Remove add and remove the objects the service holds.
	/// </summary>
	public interface INameService : IService {
		/// <summary>
		/// Registers a game object.
		/// </summary>
		/// <param name="obj">Object.</param>
		void Register(GameObject obj);

		/// <summary>
		/// Removes a game object.
		/// </summary>
		/// <param name="obj">Object.</param>
		void Remove(GameObject obj);

		/// <summary>
		/// Gets the game objects with the specified name.
		/// </summary>
		/// <param name="name">Name.</param>
		List<GameObject> GetByName(string name);

		/// <summary>
		/// Gets the game objects with the specified tag.
		/// </summary>
		/// <param name="tag">Tag.</param>
		List<GameObject> GetByTag(string tag);

		///<summary>
		///Returns the first occurence of an object by the specified name.
		///</summary>
		GameObject FirstByName(string name);

		/// <summary>
		/// Return the first occurence of an object with the sepecified tag.
		/// </summary>
		/// <returns>The by tag.</returns>
		/// <param name="tag">Tag.</param>
		GameObject FirstByTag(string tag);
	}
}
