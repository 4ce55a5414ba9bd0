/*
 * Claims the rewards of an expedition read from the context: a null expedition logs a warning and
 * stops, otherwise ClaimRewards is called.
 */
using System;
using Treatfighter.Models;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using UnityEngine;
using Treatfighter.Activities;

[CATegory("Action/TreatFighter")]
public class ClaimExpeditionRewardsAction : CATInstantAction
{
    public ExpeditionValue expedition;

    protected override void DoAction(CATContext context)
    {
        var theExpedition = expedition.GetValue(context);
        if (theExpedition == null)
        {
            Debug.LogWarning("That expedition is null!");
            return;
        }

        Debug.Log("Claiming expedition rewards: " + theExpedition.Name);

        theExpedition.ClaimRewards();
    }

    /// <summary>
    /// Adds a field check for expedition to the base validation results.
    /// </summary>
    public override System.Collections.Generic.List<ValidationResult> Validate()
    {
        var results = base.Validate();

        results.AddRange(ValidateField("expedition"));

        return results;
    }
    
}
