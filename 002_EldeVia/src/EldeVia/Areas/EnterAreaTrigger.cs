using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT;
using EldeVia.CAT.Values;

namespace EldeVia.Areas {
	[CATegory("Trigger/Area")]
	[CATDescription("Fires when the player is in a specific area.", new string[] { "areaID: The ID of the area to check." })]
	public class EnterAreaTrigger : CATrigger {
		public StringValue areaID;					// The ID to check for.
		private EventSubscription subscription;		// The subscription to area events.
		
		public override Deferred StartListening(CATContext context, TriggerCallback callback) {	// Start listening for the condition to happen.
			// A repeat call returns the base Deferred without adding a second subscription.
			if(IsListening) {														// If already listening...
				return base.StartListening(context, callback);						// ...do nothing.
			}

			// The base call runs before the early returns, so with no conductor or area service
			// the trigger counts as listening but never fires.
			Deferred result = base.StartListening(context, callback);				// Call the base StartListening to get the Deferred we will return.

			Conductor conductor = Conductor.GetConductor();							// Get the game conductor.
			if(conductor == null) {													// If the conductor wasn't found...
				return result;														// ...stop now.
			}

			IAreaService asvc = conductor.GetLocalServiceByInterface<IAreaService>();	// Get the area service from the conductor.
			if(asvc == null) {														// If the area service wasn't found...
				return result;														// ...stop now.
			}

			// checkOnStart covers starting inside the area, where no area event would arrive.
			if(checkOnStart && asvc.GetAreaID() == areaID.GetValue(context)) {		// If we were supposed to do an initial check and we're in the area already...
				Fire(true, new List<GameObject>());									// ...fire the trigger immediately.
			}

			// areaID is resolved again with the captured context on every event. evt.data must be
			// an Area, or reading areaID throws.
			subscription = CATEventManager.SubscribeGlobal("OnAreaChange", (CATEvent evt) => {	// Subscribe to the global enter area event.
				bool inArea = (evt.data as Area).areaID == areaID.GetValue(context);	// Store whether the new area matches the area to check for.
				if(!triggered && inArea) {											// If the trigger hasn't been hit and the new area matches the area...
					Fire(true, new List<GameObject>());								// ...fire the trigger.
				} else if(triggered && !inArea) {									// Otherwise if the trigger has been hit and the new area isn't the right area...
					Fire(false, new List<GameObject>());							// ...reset the trigger.
				}
			}, false);																// And subscribe to the event.
			
			return result;															// Return the Deferred we got earlier.
		}

		// Unsubscribing before the base call means no event reaches the handler once listening has
		// stopped.
		public override void StopListening() {										// Stop listening for the trigger condition to happen.
			if(subscription != null) {												// If we have a subscription...
				subscription.Unsubscribe();											// ...unsubscribe from the event.
			}
			base.StopListening();													// Call the base StopListening.
		}

		public override List<ValidationResult> Validate() {		// Check that the action is complete.
			List<ValidationResult> results = base.Validate();	// Build the validation results list.
			results.AddRange(ValidateField("areaID"));			// Validate the areaID field.
			if(!areaID.IsReference && string.IsNullOrEmpty(areaID.value)) {		// If the areaID isn't a reference and is empty...
				results.Add(ValidationResult.Error(this, "areaID", "areaID must not be empty."));	// ...report an error.
			}
			return results;										// Return the validation results list.
		}
	}
}
