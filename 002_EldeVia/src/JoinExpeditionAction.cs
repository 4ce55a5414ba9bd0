/*
 * Sends the fighter list read from the context on the expedition read from the context, passing
 * the whole list to SendFighters.
 */
using System;
using Treatfighter.Models;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using UnityEngine;
using Treatfighter.Activities;

[CATegory("Action/TreatFighter")]
public class JoinExpeditionAction : CATInstantAction
{
    public ExpeditionValue expedition;
    public FighterListValue fighters;

    protected override void DoAction(CATContext context)
    {
        expedition.GetValue(context).SendFighters(fighters.GetValue(context));
    }

    /// <summary>
    /// Adds field checks for both expedition and fighters.
    /// </summary>
    public override System.Collections.Generic.List<ValidationResult> Validate()
    {
        var results = base.Validate();

        results.AddRange(ValidateField("expedition"));
        results.AddRange(ValidateField("fighters"));

        return results;
    }

}
