/*
 * Claims a cooked recipe instance read from the context: a null value is logged as a warning and
 * skipped, otherwise Claim is called on it.
 */
using System;
using Treatfighter.Models;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using UnityEngine;


[CATegory("Action/TreatFighter")]
public class ClaimCookedRecipeAction : CATInstantAction
{
    public RecipeInstanceValue recipe;

    protected override void DoAction(CATContext context)
    {
        var theRecipe = recipe.GetValue(context);
        if (theRecipe == null)
        {
            Debug.LogWarning("That recipe is null!");
            return;
        }

        Debug.Log("Claiming cooked recipe: " + theRecipe.FighterName);

        theRecipe.Claim();
    }

    /// <summary>
    /// Adds a field check for recipe to the base validation results.
    /// </summary>
    public override System.Collections.Generic.List<ValidationResult> Validate()
    {
        var results = base.Validate();

        results.AddRange(ValidateField("recipe"));

        return results;
    }

}
