/*
 * Compares the current player's crystal count, read from the game service singleton, with a
 * configured integer, using the chosen comparison type and range.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace EldeVia.CAT {
	[CATegory("Condition/TreatFighter")]
	public class CrystalsCondition : CATCondition {
		[Tooltip("The type of comparison to make.")]
		public ComparisonType comparisonType;
		[Tooltip("The value the crystals should be compared against.")]
		[FormerlySerializedAs("comparison")]
        public CAT.Values.IntegerValue comparisonValue;
		[Tooltip("The value the crystals should be compared against.")]
		public CAT.Values.IntegerValue range;

		protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
		{
			float currentCrystals = TreatfighterGameService.Instance.State.CurrentPlayerInventory.Crystals;
			int comparison = comparisonValue.GetValue(context);
            return Deferred.Succeed(ComparisonUtilities.Compare(comparisonType, currentCrystals, comparison, range.GetValue(context)));
		}

		public override List<ValidationResult> Validate() {
			var results = base.Validate ();
			results.AddRange (ValidateField ("comparisonValue"));
			results.AddRange (ValidateField ("range"));
			return results;
		}
	}
}
