/*
 * Compares how much of a candy type the current player holds against the amount named by a
 * candy-amount value, using the chosen comparison type and range. The check gives false when no
 * candy amount resolves. A candy type with no inventory entry counts as zero held.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace EldeVia.CAT {
	[CATegory("Condition/TreatFighter")]
	public class CandyAmountCondition : CATCondition {
		public CandyAmountValue candyAmount;
		[Tooltip("The type of comparison to make.")]
		public ComparisonType comparisonType;
		[Tooltip("The value the crystals should be compared against.")]
		public CAT.Values.IntegerValue range;

		protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
		{
			var recipe = candyAmount.GetValue (context);
			if(recipe == null)
			{
				return Deferred.Succeed(false);
			}

			// FirstOrDefault takes the first inventory entry whose candy type matches; with no
			// match it yields null, which the next line turns into zero.
			var candyInventoryAmount = Conductor.GetConductor().GetLocalServiceByInterface<ITreatfighterGameService>().State.CurrentPlayerInventory.Candy.FirstOrDefault(o => o.CandyType == recipe.CandyType);
			
			int playerCandyInventory = candyInventoryAmount == null ? 0 : candyInventoryAmount.Amount;
			return Deferred.Succeed(ComparisonUtilities.Compare(comparisonType, playerCandyInventory, recipe.Amount, range.GetValue(context)));
		}

		public override List<ValidationResult> Validate() {
			var results = base.Validate ();
			results.AddRange (ValidateField ("recipe"));
			results.AddRange (ValidateField ("candy"));
			results.AddRange (ValidateField ("range"));
			return results;
		}
	}
}
