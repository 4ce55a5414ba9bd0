using System.Collections.Generic;
using EldeVia.Storage;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using EldeVia.Name;
using UnityEngine;

namespace EldeVia.Areas {
	[CATegory("Condition/Area")]
	[CATDescription("Check if the player is in a specific area.", new string[] { "areaID: The ID of the area to check." })]
	public class InAreaCondition : CATCondition {
		public StringValue areaID;			// The ID of the area to look for.

		// A missing conductor or area service gives false rather than a failure. AreaService
		// returns an empty ID when no area is set, so the check is then false for any non-empty
		// areaID.
		protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets) {	// Do the check.
			Conductor conductor = Conductor.GetConductor();						// Get the game conductor.
			if(conductor == null) {												// If the conductor wasn't found...
				return Deferred.Succeed(false);									// ...return a succeeded Deferred with false.
			}
			IAreaService asvc = conductor.GetLocalServiceByInterface<IAreaService>();	// Get the area service from the conductor.
			if(asvc == null) {													// If the area service wasn't found...
				return Deferred.Succeed(false);									// ...return a succeeded Deferred with false.
			}

			return Deferred.Succeed(asvc.GetAreaID() == areaID.GetValue(context));	// Return a Deferred with the result of the comparison.
		}

		// Literal IDs must be non-empty, while references are checked only by ValidateField.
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
