using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using EldeVia.Storage;
using EldeVia.CAT;

namespace EldeVia.Areas {
	/// <summary>
	/// Area asset that can also be saved to and loaded from the storage service.
	/// </summary>
	[CreateAssetMenu(fileName = "Area", menuName = "CAT/Area", order = 1)]
	public class Area : ScriptableObject, IStorable {							// Class to hold info about an area.
		public string areaID;													// The ID of this area.
		public string realmID;													// The ID of the realm for this area.
		public string sceneName;												// The name of the scene of this area

		public virtual string GetTypeName(IStorageService service) {			// Get the name of this save object's type.
			return GetType().Name;												// Return the name of this object's class.
		}
		
		/// <summary>
		/// The key order, realm first and then area, must match the order in which Load builds its
		/// key list.
		/// </summary>
		public virtual List<string> GetStorageKeys(IStorageService service) {	// Get the list of storage keys used with this item.
			return new List<string>(new string[] { "realmID", "areaID" });		// Return a list of the keys used for save files.
		}

		public virtual Dictionary<string, object> GetState(IStorageService service) {	// Retrieve any data that should be stored.
			Dictionary<string, object> state = new Dictionary<string, object>();		// Create a new state dictionary.
			// Saving an unnamed area renames the asset itself to a new GUID, and later saves keep
			// that name.
			if(string.IsNullOrEmpty(name)) {							// If the name isn't set...
				name = Guid.NewGuid().ToString();							// ...generate a GUID as the name.
			}
			state["name"] = name;										// Add the name to the dictionary.
			state["areaID"] = areaID;									// Add the area ID to the dictionary.
			state["realmID"] = realmID;									// Add the realm ID to the dictionary.
			return state;												// Return the state dictionary.
		}
		
		public virtual void SetState(IStorageService service, Dictionary<string, object> state) {	// Set all relevant data.
			// State must hold name, areaID and realmID as strings, or this throws. sceneName is
			// neither saved nor restored here.
			name = (string)state["name"];								// Set the name.
			areaID = (string)state["areaID"];							// Set the area ID.
			realmID = (string)state["realmID"];							// Set the realm ID.
		}

		/// <summary>
		/// Failures come back as a failed Deferred rather than an exception, so callers always get
		/// a Deferred.
		/// </summary>
		public Deferred Save() {													// Save the area.
			Conductor conductor = Conductor.GetConductor();							// Get the game conductor.
			if(conductor == null) {													// If no conductor found...
				return Deferred.Fail(new Exception("No storage service."));			// ...return a failed Deferred.
			}
			IStorageService storage = conductor.GetLocalServiceByInterface<IStorageService>();	// Get the storage service from the conductor.
			if(storage == null) {													// If no storage service found...
				return Deferred.Fail(new Exception("No storage service."));			// ...return a failed Deferred.
			}
			return storage.Save(this);												// Save the area.
		}

		/// <summary>
		/// With loadScene set and a loaded area, the result chains into LoadScene. Otherwise it is
		/// the area, or null if the loaded object was not an Area.
		/// </summary>
		public static Deferred Load(string realmID, string areaID, bool loadScene = false) {	// Load an area.
			Conductor conductor = Conductor.GetConductor();							// Get the game conductor.
			if(conductor == null) {													// If no conductor found...
				return Deferred.Fail(new Exception("No storage service."));			// ...return a failed Deferred.
			}
			IStorageService storage = conductor.GetLocalServiceByInterface<IStorageService>();	// Get the storage service from the conductor.
			if(storage == null) {													// If no storage service found...
				return Deferred.Fail(new Exception("No storage service."));			// ...return a failed Deferred.
			}

			List<string> keys = new List<string>();									// Create a list for the keys.
			keys.Add(realmID);														// Add the realm ID key.
			keys.Add(areaID);														// Add the area ID key.
			
			return storage.Load<Area>(keys).AddCallback((object res, object[] parms) => {	// Load the area and when done do stuff...
				Area area = res as Area;											// Get the loaded area.
				if(loadScene && area != null) {										// If we're loading the scene too and the area loaded...
					return area.LoadScene();										// ...load the scene.
				}
				return area;														// Return the loaded area.
			});
		}

		/// <summary>
		/// This always succeeds with this area, and an empty sceneName does nothing.
		/// SceneManager.LoadScene finishes on a later frame, so the Deferred can resolve before the
		/// new scene is active.
		/// </summary>
		public virtual Deferred LoadScene() {										// Load the scene.
			if(!string.IsNullOrEmpty(sceneName)) {									// If the scene's name is valid...
				if(Application.CanStreamedLevelBeLoaded(sceneName)) {				// If the scene can be loaded...
					SceneManager.LoadScene(sceneName);								// ...load the scene.
				}
			}
			return Deferred.Succeed(this);
		}
	}
}
