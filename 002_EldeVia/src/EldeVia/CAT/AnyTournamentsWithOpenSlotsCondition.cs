/*
 * Condition that passes when any of the current player's fighters is in an activity that is an
 * ITournament with more than zero open slots; a fighter with any other activity, or none, does not
 * count.
 */
using EldeVia.CAT;
using System.Collections.Generic;
using System.Linq;
using Treatfighter.Models;
using UnityEngine;

namespace EldeVia.CAT
{
    [CATegory("Condition/TreatFighter")]
    public class AnyTournamentsWithOpenSlotsCondition : CATCondition
    {
        protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
        {
            var fighterList = TreatfighterGameService.Instance.State.CurrentPlayer.GetFighters();
            var hasTournamentWithSlots = fighterList.Any(fighter =>
                fighter.Activity is ITournament && ((ITournament) fighter.Activity).OpenSlots > 0);
            return Deferred.Succeed(hasTournamentWithSlots);
        }
    }
}
