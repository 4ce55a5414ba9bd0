using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT;
using EldeVia.Realms;
using EldeVia.Storage;
using EldeVia.Name;

namespace EldeVia.Areas {
	/// <summary>
	/// Holds the current area and switches areas, changing realm first when needed. Initialize must
	/// run before EnterArea, because SetAndLoadArea reads parent.
	/// </summary>
	public class AreaService : ServiceBehaviour, IAreaService {					// Area service.
		private Conductor parent;												// The current conductor.
		public Area area;														// The current area.
		public List<Area> localAreas;											// Areas that are in this save file.
		
		public void Initialize(Conductor conductor) {							// Initialize the service.
			parent = conductor;													// Save the conductor.
		}
		
		public Deferred Stop() {												// Stop the service.
			return Deferred.Succeed(true);
		}

		public Deferred EnterArea(string realmID, string areaID) {				// Enter an area.
			// Local areas win over storage, and the first entry with a matching areaID is used.
			// realmID is only used on the storage path, and localAreas must not be null.
			for(int x = 0; x < localAreas.Count; ++x) {							// Go through all the local areas...
				if(localAreas[x].areaID == areaID) {							// If this is the area...
					return SetAndLoadArea(localAreas[x]);						// ...set this area and then load it.
				}
			}
			return Area.Load(realmID, areaID).AddCallback((result, parms) => {	// Load the new area and then...
				return SetAndLoadArea(result as Area);							// Set the new area and then load it.
			});
		}
		
		/// <summary>
		/// The order is BeforeAreaChange, then any realm change, then area assignment, then the
		/// scene load, then OnAreaChange. During a realm change GetAreaID still reports the old
		/// area.
		/// </summary>
		private Deferred SetAndLoadArea(Area newArea) {							// Set the new area and then load it.
			CATEventManager.FireGlobalEvent(gameObject, "BeforeAreaChange", newArea);	// Fire the before area change event.
			IRealmService realmService = parent.GetLocalServiceByInterface<IRealmService>();	// Get the realm service.
			// Without a realm service the realm step is skipped entirely.
			if(realmService != null && newArea.realmID != realmService.GetRealmID()) {	// If the new area is on another realm...
				return realmService.EnterRealm(newArea.realmID).AddCallback((object res, object[] parms) => {	// ...load the realm and then...
					area = newArea;													// Set the area.
					return area.LoadScene().AddCallback((object result, object[] args) => {		// Load the scene.
						CATEventManager.FireGlobalEvent(gameObject, "OnAreaChange", area);	// Fire the after area change event.
						return result;													// Return the result.
					});
				});
			}
			area = newArea;										// Set the area.
			return area.LoadScene().AddCallback((object result, object[] args) => {				// Load the scene.
				CATEventManager.FireGlobalEvent(gameObject, "OnAreaChange", area);	// Fire the after area change event.
				return result;													// Return the result.
			});
		}

		/// <summary>
		/// Returns an empty string instead of null, so ID comparisons never see null.
		/// </summary>
		public string GetAreaID() {												// Get the ID of the current area.
			if(area == null) {													// If there is no area...
				return string.Empty;											// ...return an empty string.
			}
			return area.areaID;													// Return the ID.
		}

		public Area GetArea() {													// Get the current area.
			return area;														// Return the area.
		}
	}
}
