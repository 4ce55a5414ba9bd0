/*
 * Condition that passes when at least one fighter held by the game service has a Sweetness inside
 * an inclusive range read from the context. DoCheck fetches the service and both bounds. It
 * answers false at once when the list is empty, and otherwise scans the fighters and stops at the
 * first match. Validate adds the checks for both bound fields to those of the base class.
 */
using ChimaeraWrapper;
using System;
using System.Collections.Generic;
using EldeVia;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using BitcoinWrapper;
using Treatfighter.Models;
using UnityEngine;

[CATegory("Condition/TreatFighter")]
public class AnyFighterWithSweetnessCondition : CATCondition
{
    public SweetnessValue minSweetness;
    public SweetnessValue maxSweetness;

    protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
    {
        var service = EldeVia.Conductor.GetConductor().GetLocalServiceByInterface<ITreatfighterGameService>() as TreatfighterGameService;
        var availableFighters = service.AvailableTreatsGO;
        Sweetness minSweetness = this.minSweetness.GetValue(context);
        Sweetness maxSweetness = this.maxSweetness.GetValue(context);

        if (availableFighters.Count == 0)
        {
            return Deferred.Succeed(false);
        }
        
        bool sweetnessFound = false;

        foreach (var fighter in availableFighters)
        {
            ObjectHolderComponent holder = fighter.GetComponent<ObjectHolderComponent>();
            Fighter f = holder.Object as Fighter;
            // Both bounds are inclusive, so a fighter equal to either bound matches; when min is
            // above max, no fighter can match and the result is false.
            if (f.Sweetness >= minSweetness && f.Sweetness <= maxSweetness)
            {
                sweetnessFound = true;
                break;
            }
        }

        return Deferred.Succeed(sweetnessFound);
    }

    public override List<ValidationResult> Validate()
    {
        var results = base.Validate();

        results.AddRange(ValidateField("minSweetness"));
        results.AddRange(ValidateField("maxSweetness"));

        return results;
    }
}
