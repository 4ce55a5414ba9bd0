/*
 * Compares the game service's current FTUE state with a configured FTUE state, using the chosen
 * comparison type and range.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EldeVia.CAT {
	[CATegory("Condition/TreatFighter")]
	public class FTUEStateCondition : CATCondition {
		[Tooltip("The type of comparison to make.")]
		public ComparisonType comparisonType;

		[Tooltip("The value the crystals should be compared against.")]
		public FTUEStateValue comparisonValue;

		[Tooltip("The range the FTUEState should be compared against.")]
		public CAT.Values.IntegerValue range;

		protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
		{
			Treatfighter.Models.FTUEState currentState = TreatfighterGameService.Instance.FTUEState;
			Treatfighter.Models.FTUEState comparisonState = comparisonValue.GetValue(context);

			// Both states are cast to int, so the comparison follows the enum's underlying
			// numbers; reordering or renumbering the enum members changes which states pass.
			return Deferred.Succeed (ComparisonUtilities.Compare(comparisonType, (int)currentState, (int)comparisonState, range.GetValue(context)));
		}

		public override List<ValidationResult> Validate() {
			var results = base.Validate ();
			results.AddRange (ValidateField ("comparisonValue"));
			results.AddRange (ValidateField ("range"));
			return results;
		}
	}
}
