/*
 * Cooks a sweetener for a fighter with a chosen reward. The sweetener, fighter and reward choice
 * are read from the context in that order, and the first one that is null stops the action with a
 * warning. Before Cook is called, the fighter's Id and the reward choice's Id are stored on the
 * sweetener.
 */
using System;
using Treatfighter.Models;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using UnityEngine;

[CATegory("Action/TreatFighter")]
public class CookSweetenerAction : CATInstantAction
{
    public SweetenerInstanceValue sweetener;
    public SweetenerRewardChoiceValue rewardChoice;
    public FighterValue fighter;

    protected override void DoAction(CATContext context)
    {
        var theSweetener = sweetener.GetValue(context);
        if (theSweetener == null)
        {
            Debug.LogWarning("That sweetener is null!");
            return;
        }

        var theFighter = fighter.GetValue(context);
        if (theFighter == null)
        {
            Debug.LogWarning("That fighter is null!");
            return;
        }

        var theRewardChoice = rewardChoice.GetValue(context);
        if (theRewardChoice == null)
        {
            Debug.LogWarning("That reward is null!");
            return;
        }

        Debug.Log("Cooking sweetener: " + theSweetener.Name + " Rewards " + rewardChoice.GetValue(context));

        theSweetener.FighterId = theFighter.Id;
        theSweetener.RewardChoiceId = theRewardChoice.Id;

        theSweetener.Cook(theFighter, theRewardChoice);
    }

    /// <summary>
    /// Checks the sweetener and fighter fields; the reward choice is guarded only by the null check
    /// in DoAction.
    /// </summary>
    public override System.Collections.Generic.List<ValidationResult> Validate()
    {
        var results = base.Validate();

        results.AddRange(ValidateField("sweetener"));
        results.AddRange(ValidateField("fighter"));

        return results;
    }

}
