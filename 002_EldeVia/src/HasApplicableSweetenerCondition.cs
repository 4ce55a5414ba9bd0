/*
 * Checks whether the current player's inventory holds an unused sweetener for the fighter's next
 * sweetness step, which is one above its highest applied sweetener.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia;
using EldeVia.CAT;
using TreatFighterCalculator.Models;

[CATegory("Condition/TreatFighter")]
public class HasApplicableSweetenerCondition : CATCondition {

	public FighterValue fighter;

	protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
	{
		var targetPlayer = TreatfighterGameService.Instance.State.CurrentPlayer;
		var targetInventory = TreatfighterGameService.Instance.State.CurrentPlayerInventory;
		var targetFighter = fighter.GetValue(context);

		// Example: when the highest applied sweetener is 2, only sweeteners that require 3 can
		// match.
		var nextSweetness = targetFighter.HighestAppliedSweetener + 1;

		var applicableSweeteners = targetInventory.Sweeteners;

		foreach (var sweetener in applicableSweeteners) {
			// Any state ordered before Pending counts as unused, so sweeteners already pending or
			// beyond are skipped.
			if(sweetener.State < ChimaeraPlatform.Interfaces.ActivityState.Pending && sweetener.RequiredSweetness == nextSweetness)
			{
				// The first match ends the search; an empty sweetener list falls through to false.
				return Deferred.Succeed(true);
			}
		}	

		return Deferred.Succeed(false);
	}

}
