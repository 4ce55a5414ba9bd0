/*
 * Cooks a recipe for a fighter: the recipe is read from the context and, when it is not null, Cook
 * receives the fighter value read from the same context.
 */
using System;
using Treatfighter.Models;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using UnityEngine;

[CATegory("Action/TreatFighter")]
public class CookRecipeAction : CATInstantAction
{
    public RecipeValue recipe;
    public FighterValue fighter;

    protected override void DoAction(CATContext context)
    {
        var theRecipe = recipe.GetValue(context);
        if (theRecipe == null)
        {
            Debug.LogWarning("That recipe is null!");
            return;
        }

        Debug.Log("Cooking recipe: " + theRecipe.Name);

        theRecipe.Cook(fighter.GetValue(context));
    }

    /// <summary>
    /// Adds field checks for both recipe and fighter to the base results.
    /// </summary>
    public override System.Collections.Generic.List<ValidationResult> Validate()
    {
        var results = base.Validate();
        

        results.AddRange(ValidateField("recipe"));
        results.AddRange(ValidateField("fighter"));

        return results;
    }
    
}
