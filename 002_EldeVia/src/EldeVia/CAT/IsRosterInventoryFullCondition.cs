/*
 * Treats the roster as full when the player's available treat slots fall below a configurable
 * minimum, which defaults to 1.
 */
using UnityEngine;
using EldeVia;
using EldeVia.CAT.Values;
using System.Collections.Generic;
using ChimaeraPlatform;
using UnityEngine.UI;
using Treatfighter.Models;
using Treatfighter.Activities;
using ChimaeraPlatform.Activities;
using TreatFighterCalculator.Models;

namespace EldeVia.CAT
{
    [CATegory("Condition/TreatFighter")]
    public class IsRosterInventoryFullCondition : CATCondition
    {
        public CAT.Values.IntegerValue minimumAvailable = new CAT.Values.IntegerValue(1);

        protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
        {
            var currentInventory = TreatfighterGameService.Instance.State.CurrentPlayerInventory;
            // Example: with the default of 1, zero open slots gives true, and one or more gives
            // false.
            return Deferred.Succeed(currentInventory.AvailableTreatSlots < minimumAvailable.GetValue(context));
        }
    }
}
