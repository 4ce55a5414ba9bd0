/*
 * Deconstructs a fighter read from the context: a null fighter logs a warning and stops, otherwise
 * Deconstruct is called on it.
 */
using System;
using Treatfighter.Models;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using UnityEngine;


[CATegory("Action/TreatFighter")]
public class DeconstructFighterAction : CATInstantAction
{
    public FighterValue fighter;

    protected override void DoAction(CATContext context)
    {
        var theFighter = fighter.GetValue(context);
        if (theFighter == null)
        {
            Debug.LogWarning("That fighter is null!");
            return;
        }

        Debug.Log("Deconstructing fighter: " + theFighter.Name);

        theFighter.Deconstruct();
    }

    /// <summary>
    /// Adds a field check for fighter to the base validation results.
    /// </summary>
    public override System.Collections.Generic.List<ValidationResult> Validate()
    {
        var results = base.Validate();

        results.AddRange(ValidateField("fighter"));

        return results;
    }
    
}
