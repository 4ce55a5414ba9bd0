using System.Collections.Generic;
using UnityEngine;

namespace EldeVia.CAT {
	[CATegory("Condition/TreatFighter")]
	public class FighterSweetnessCondition : CATCondition {
		public FighterValue fighter;
		public SweetnessValue minSweetness;
		public SweetnessValue maxSweetness;

		protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
		{
			// No fighter, such as an empty slot, fails any set bound.
			var targetFighter = fighter.GetValue(context);

			var minimum = minSweetness.GetValue(context); 
			var maximum = maxSweetness.GetValue(context);

			// Sweetness.Any on either bound disables that bound, so Any/Any always passes and a
			// single set bound gives an open range.
			if(minimum != Treatfighter.Models.Sweetness.Any && (targetFighter == null || targetFighter.Sweetness < minimum))
			{
				return Deferred.Succeed(false);
			}

			// Both bounds are inclusive: a fighter whose sweetness equals the maximum still
			// passes.
			if(maximum != Treatfighter.Models.Sweetness.Any && (targetFighter == null || targetFighter.Sweetness > maximum))
			{
				return Deferred.Succeed(false);
			}

			return Deferred.Succeed(true);
		}

		public override List<ValidationResult> Validate() {
			var results = base.Validate ();
			results.AddRange (ValidateField ("fighter"));
			results.AddRange (ValidateField ("minSweetness"));
			results.AddRange (ValidateField ("maxSweetness"));
			return results;
		}
	}
}
