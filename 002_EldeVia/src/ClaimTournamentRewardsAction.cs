/*
 * Claims the rewards of a tournament read from the context: a null tournament logs a warning and
 * stops, otherwise ClaimRewards is called.
 */
using System;
using Treatfighter.Models;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using UnityEngine;

[CATegory("Action/TreatFighter")]
public class ClaimTournamentRewardsAction : CATInstantAction
{
    public TournamentValue tournament;

    protected override void DoAction(CATContext context)
    {
        var theTournament = tournament.GetValue(context);
        if (theTournament == null)
        {
            Debug.LogWarning("That tournament is null!");
            return;
        }

        Debug.Log("Claiming tournament rewards: " + tournament.GetValue(context).Name);

        theTournament.ClaimRewards();
    }

    /// <summary>
    /// Adds a field check for tournament to the base validation results.
    /// </summary>
    public override System.Collections.Generic.List<ValidationResult> Validate()
    {
        var results = base.Validate();

        results.AddRange(ValidateField("tournament"));

        return results;
    }
}
