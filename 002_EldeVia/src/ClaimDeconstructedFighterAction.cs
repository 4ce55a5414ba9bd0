/*
 * Claims a finished fighter deconstruction: the deconstruction is read from the context and, when
 * it is not null, ClaimDeconstruction is called on its fighter.
 */
using System;
using Treatfighter.Models;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using UnityEngine;


[CATegory("Action/TreatFighter")]
public class ClaimDeconstructedFighterAction : CATInstantAction
{
    public DeconstructionValue deconstruction;

    protected override void DoAction(CATContext context)
    {
        var theDeconstruction = deconstruction.GetValue(context);
        if (theDeconstruction == null)
        {
            Debug.LogWarning("That fighter is null!");
            return;
        }

        Debug.Log("Claiming deconstructed fighter: " + theDeconstruction.Fighter.Name);

        theDeconstruction.Fighter.ClaimDeconstruction();
    }

    /// <summary>
    /// Adds a field check for deconstruction to the base validation results.
    /// </summary>
    public override System.Collections.Generic.List<ValidationResult> Validate()
    {
        var results = base.Validate();

        results.AddRange(ValidateField("deconstruction"));

        return results;
    }
}
