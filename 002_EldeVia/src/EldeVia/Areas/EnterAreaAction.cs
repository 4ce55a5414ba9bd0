using System;
using System.Collections;
using System.Collections.Generic;
using EldeVia.Storage;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using EldeVia.Name;
using UnityEngine;

namespace EldeVia.Areas {	
	/// <summary>
	/// Designer-facing action whose IDs are resolved from the context at run time, so both may be
	/// references.
	/// </summary>
	[CATegory("Action/Area")]
	[CATDescription("Immediately enter a new area.", new string[] { "areaID: The ID of the new area.", "realmID: The ID of the realm the area is in." })]
	public class EnterAreaAction : CATYieldAction {
		public StringValue areaID;			// The ID of the new area.
		public StringValue realmID;			// The ID of the realm containing the area.

		// A missing conductor or area service ends the action quietly with no error. Otherwise it
		// yields the Deferred returned by EnterArea.
		protected override IEnumerator DoAction(CATContext context) {			// Execute the action.
			Conductor conductor = Conductor.GetConductor();						// Get the game conductor.
			if(conductor == null) {												// If the conductor wasn't found...
				yield break;													// ...stop now.
			}
			IAreaService asvc = conductor.GetLocalServiceByInterface<IAreaService>();	// Get the area service from the conductor.
			if(asvc == null) {													// If the area service wasn't found...
				yield break;													// ...stop now.
			}

			yield return asvc.EnterArea(realmID.GetValue(context), areaID.GetValue(context));	// Enter the area.
		}

		// Empty IDs are reported only for literal values. A reference is checked by ValidateField
		// alone, because its value is known only at run time.
		public override List<ValidationResult> Validate() {						// Check that the action is complete.
			List<ValidationResult> results = base.Validate();					// Build the validation results list.
			results.AddRange(ValidateField("areaID"));							// Validate the areaID field.
			results.AddRange(ValidateField("realmID"));							// Validate the realmID field.
			if(!areaID.IsReference && string.IsNullOrEmpty(areaID.value)) {		// If the areaID isn't a reference and is empty...
				results.Add(ValidationResult.Error(this, "areaID", "areaID must not be empty."));	// ...report an error.
			}
			if(!realmID.IsReference && string.IsNullOrEmpty(realmID.value)) {	// If the realmID isn't a reference and is empty...
				results.Add(ValidationResult.Error(this, "realmID", "realmID must not be empty."));	// ...report an error.
			}
			return results;														// Return the validation results list.
		}
	}
}
