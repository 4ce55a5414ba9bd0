/*
 * Condition that passes when any fighter in the current player's inventory reports
 * IsReadyToSweeten; Any stops at the first such fighter and yields false for an empty inventory.
 */
using System.Collections.Generic;
using System.Linq;
using Treatfighter.Models;
using UnityEngine;

namespace EldeVia.CAT
{
    [CATegory("Condition/TreatFighter")]
    public class AnyFighterReadyForSweeteningCondition : CATCondition
    {
        protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
        {
            var fighterList = TreatfighterGameService.Instance.State.CurrentPlayerInventory.GetFighters();
            var fighters = fighterList.Any(fighter => fighter.IsReadyToSweeten);
            return Deferred.Succeed(fighters);
        }
    }
}
