/*
 * Claims a cooked sweetener read from the context: a null value only logs a warning, otherwise
 * Claim is called on it.
 */
using System;
using Treatfighter.Models;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using UnityEngine;


[CATegory("Action/TreatFighter")]
public class ClaimCookedSweetenerAction : CATInstantAction
{
    public SweetenerInstanceValue sweetener;

    protected override void DoAction(CATContext context)
    {
        var theSweetener = sweetener.GetValue(context);
        if (theSweetener == null)
        {
            Debug.LogWarning("That sweetener is null!");
            return;
        }

        Debug.Log("Claiming cooked sweetener: " + theSweetener.Name);

        theSweetener.Claim();
    }

    /// <summary>
    /// Adds a field check for sweetener to the base validation results.
    /// </summary>
    public override System.Collections.Generic.List<ValidationResult> Validate()
    {
        var results = base.Validate();

        results.AddRange(ValidateField("sweetener"));

        return results;
    }
}
