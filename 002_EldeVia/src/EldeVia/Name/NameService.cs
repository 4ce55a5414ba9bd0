using UnityEngine;
using System;
using System.Collections.Generic;
using EldeVia;

namespace EldeVia.Name
{
	/// <summary>
	/// Cached names lookup service.
	/// Useful for when you're namespacing your prefabs, ex. Enemy/Fast_Enemy
	/// Or spawning duplicates, or in-heirarchy children, etc. Don't let unity
	/// clean up your heirarchy, do it yourself and fast with a cache.
	/// </summary>
	public class NameService : ServiceBehaviour, INameService
	{
		[Header("NameService Options")]
		public bool caseSensitive;
		
		[Header("Debug Options")]
		public bool enableDebugMessages;

		Dictionary<string, List<GameObject>> namedCache = new Dictionary<string, List<GameObject>>();
		Dictionary<string, List<GameObject>> taggedCache = new Dictionary<string, List<GameObject>>();

		/// <summary>
		/// Registers the specified GameObject by both name and tag. Should
		/// be called as soon as the object is ready (typically Awake(), 
		/// when it is instantiated).
		/// </summary>
		/// <param name="obj">GameObject to register</param>
		public void Register(GameObject obj){
			// Strip ugly suffixes (and ideally, prefixes)
			// Just use the name before subsequent uses - How? CACHING! We finally have candy!
			string name = ProcessName(obj.name);
			// The same objList variable is reused for the tag cache below.
			List<GameObject> objList;
			if(!namedCache.TryGetValue(name, out objList)){
				objList = new List<GameObject>{obj};
				namedCache.Add(name, objList);
				
				if(enableDebugMessages){
					Debug.Log("Created a new Name entry in NameService for '" 
					          	+ name + "' and successfully registered '" 
					          	+ obj.name + "'.", obj);
				}
			} else {
				// A GameObject is added to each list at most once.
				if( !objList.Contains(obj) ){
					objList.Add(obj);
					
					if(enableDebugMessages){
						Debug.Log("Succesfully registered '" + obj.name 
					          		+ "' to NameService under the Name entry '" 
					          		+ name + "'.", obj);
					}
				}else{
					if(enableDebugMessages){
						Debug.LogWarning("The GameObject named '" + obj.name 
						               + "' is already registered under the Name entry '" 
						               + name + "'.", obj);
					}
				}
			}
			
			// The tag is read at registration time, so changing the tag later leaves the object
			// listed under its old tag.
			if(!taggedCache.TryGetValue(obj.tag, out objList)){
				objList = new List<GameObject>{obj};
				taggedCache.Add(obj.tag, objList);
				
				if(enableDebugMessages){
					Debug.Log("Created a new Tag entry in NameService for '" 
					          	+ obj.tag + "' and successfully registered '" 
					          	+ obj.name + "'.", obj);
				}
			} else {
				if( !objList.Contains(obj) ){
					objList.Add(obj);
					
					if(enableDebugMessages){
						Debug.Log("Succesfully registered '" + obj.name 
					          		+ "' to NameService under the Tag entry '" 
					          		+ obj.tag + "'.", obj);
					}
				}else{
					if(enableDebugMessages){
						Debug.LogWarning("The GameObject named '" + obj.name 
						               + "' is already registered under the Tag entry '" 
						               + obj.tag + "'.", obj);
					}
				}
			}
		}

		/// <summary>
		/// Remove the specified GameObject from both the name and tag cache. 
		/// This should be called before the object is destroyed or repooled 
		/// (typically OnDestroy())
		/// </summary>
		/// <param name="obj">The GameObject to remove from the cache.</param>
		public void Remove(GameObject obj){
			// Remove must see the same name and tag as Register, so renaming or retagging before
			// destroying leaves stale entries.
			string name = ProcessName(obj.name);
			List<GameObject> objList;
			if(!namedCache.TryGetValue(name, out objList)){
				if(enableDebugMessages){
					Debug.LogError("Cannot remove the GameObject '" + obj.name 
					             + "' from NameService because no Name entry exists for '" 
					             + name + "'.", obj);
				}
				// If the name entry is missing, the method returns before the tag cache is
				// touched.
				return;
			}else{
				if(objList.Contains(obj)){
					objList.Remove(obj);
					// Empty lists are removed from the cache, so FirstByName's empty-list branch
					// is reached only if a caller empties the returned list.
					if(objList.Count == 0)
						namedCache.Remove(name);
				}else{
					if(enableDebugMessages){
						Debug.LogError("Cannot remove the GameObject '" + obj.name 
						             + "' from NameService because it is not registered under the Name entry '" 
						             + name + "'.", obj);
					}
				}
			}
			
			if(!taggedCache.TryGetValue(obj.tag, out objList)){
				if(enableDebugMessages){
					Debug.LogError("Cannot remove the GameObject '" + obj.name 
					             + "' from NameService because no Tag entry exists for '" 
					             + obj.tag + "'.", obj);
				}
			}else{
				if(objList.Contains(obj)){
					objList.Remove(obj);
					if(objList.Count == 0)
						taggedCache.Remove(obj.tag);
				}else{
					if(enableDebugMessages){
						Debug.LogError("Cannot remove the GameObject '" + obj.name 
						             + "' from NameService because it is not registered under the Tag entry '" 
						             + obj.tag + "'.", obj);
					}
				}
			}
		}

		/// <summary>
		/// Get all GameObjects registered under a given name.
		/// </summary>
		/// <param name="name">The name to search for.</param>
		/// <returns>All GameObjects stored under the given name, or null if
		///	none found.</returns>
		public List<GameObject> GetByName(string name)
		{
			name = ProcessName(name);
			
			List<GameObject> objList;
			if(namedCache.TryGetValue(name, out objList)){
				// This returns the cached list itself, not a copy, so changing it changes the
				// cache.
				return objList;
			}else{
				if(enableDebugMessages){
					Debug.LogWarning("NameService didn't find any GameObjects registered under the name '" 
					               	+ name + "'.");
				}
				return null;
			}
		}

		/// <summary>
		/// Get all GameObjects registered under a given tag.
		/// </summary>
		/// <param name="tag">The tag to search for.</param>
		/// <returns>All GameObjects stored under the given tag, or null if
		///	none found.</returns>
		public List<GameObject> GetByTag(string tag)
		{			
			// Tags are matched exactly, without the name processing.
			List<GameObject> objList;
			if(taggedCache.TryGetValue(tag, out objList)){
				return objList;
			}else{
				if(enableDebugMessages){
					Debug.LogWarning("NameService didn't find any GameObjects registered under the tag '" 
					               	+ tag + "'.");
				}
				return null;
			}
		}

		/// <summary>
		/// Get the first GameObject registered under a given name.
		/// </summary>
		/// <param name="name">The name to search for.</param>
		/// <returns>First GameObject found with matching name, or null if 
		/// none found</returns>
		public GameObject FirstByName(string name)
		{
			name = ProcessName(name);
			
			List<GameObject> objList;
			if(namedCache.TryGetValue(name, out objList)){
				if(objList.Count > 0){
					return objList[0];
				}else if(enableDebugMessages){
					Debug.LogWarning("NameService found an entry for a GameObject named '" 
					               	+ name + "', but no registered GameObjects remain.");
				}
			}else if(enableDebugMessages){
				Debug.LogWarning("NameService didn't find any GameObjects registered under the name '" 
				               	+ name + "'.");
			}
			return null;
		}

		/// <summary>
		/// Get the first GameObject registered under a given tag.
		/// </summary>
		/// <param name="tag">The tag to search for.</param>
		/// <returns>First GameObject found with matching tag, or null if none
		/// found</returns>
		public GameObject FirstByTag(string tag)
		{			
			List<GameObject> objList;
			if(taggedCache.TryGetValue(tag, out objList)){
				if(objList.Count > 0){
					return objList[0];
				}else if(enableDebugMessages){
					Debug.LogWarning("NameService found an entry for a GameObject tagged '" 
					               	+ tag + "', but no registered GameObjects remain.");
				}
			}else if(enableDebugMessages){
				Debug.LogWarning("NameService didn't find any GameObjects registered under the tag '" 
				               	+ tag + "'.");
			}
			return null;
		}

		private string ProcessName(string name){
			// For example, "Enemy(Clone) " becomes "Enemy", so instances share their prefab's
			// entry.
			string processedName = name.Replace("(Clone)",string.Empty).Trim();
			
			if(!caseSensitive){
				// Names are lowercased here when lookups ignore case.
				processedName = processedName.ToLower();
			}
			
			return processedName;
		}

		public void Initialize(Conductor conductor){
		}

		public Deferred Stop(){
			return Deferred.Succeed(true);
		}
	}

	/// <summary>
	/// Registers its GameObject with the Conductor's name service in Start and removes it on
	/// destroy.
	/// </summary>
	class RegisterName : MonoBehaviour
	{
		WeakReference weakNameService;
		
		void Start(){
			var conductor = Conductor.GetConductor();
			
			INameService ns = null;
			if(conductor != null){
				// The GameObject is registered in Start, not Awake, so lookups made earlier in the
				// same frame will not find it.
				weakNameService = new WeakReference
					(conductor.GetLocalServiceByInterface<INameService>());
				ns = weakNameService.Target as INameService;
				if(ns != null)
					ns.Register(this.gameObject);
			}
		}
		
		void OnDestroy(){
			INameService ns = null;
			if(weakNameService == null || (ns = weakNameService.Target as INameService ) == null)
				return;
			ns.Remove(this.gameObject);
		}
	}
}
