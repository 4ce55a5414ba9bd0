/*
 * Enters a list of fighters into a tournament, both read from the context, and logs the entry
 * before joining.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Treatfighter.Models;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using UnityEngine;

[CATegory("Action/TreatFighter")]
public class EnterTournamentAction : CATInstantAction
{
    public TournamentValue tournament;
    public FighterListValue fighters;

    protected override void DoAction(CATContext context)
    {
        // The log text gets name, space, id and a comma for each fighter; two fighters give "A 1,
        // B 2, ", with a trailing comma.
        var fighterNames = string.Empty;
        foreach (var fighter in fighters.GetValue(context))
        {
            fighterNames += fighter.Name + " " + fighter.Id + ", ";
        }
        Debug.Log("Entering tournament: " + tournament.GetValue(context).Name + " with " + fighterNames, gameObject);

        tournament.GetValue(context).Join(fighters.GetValue(context));
    }

    /// <summary>
    /// Both tournament and fighters get field checks.
    /// </summary>
    public override System.Collections.Generic.List<ValidationResult> Validate()
    {
        var results = base.Validate();

        results.AddRange(ValidateField("tournament"));
        results.AddRange(ValidateField("fighters"));

        return results;
    }

}
