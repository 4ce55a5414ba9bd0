/*
 * Passes unless the game version in the service state is below the minimum required version; an
 * equal version passes.
 */
using Treatfighter.Activities;
using Treatfighter.Models;
using System.Collections.Generic;
using EldeVia.CAT.Values;
using UnityEngine;
using ChimaeraPlatform;
using EldeVia.CAT;

[CATegory("Condition/TreatFighter")]
public class MeetsMinimumGameVersionCondition : CATCondition {

	protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
	{
		if(TreatfighterGameService.Instance.State.GameVersion
				< TreatfighterGameService.Instance.State.MinimumRequiredGameVersion)
		{
			return Deferred.Succeed(false);
		}

		return Deferred.Succeed(true);
	}

}
