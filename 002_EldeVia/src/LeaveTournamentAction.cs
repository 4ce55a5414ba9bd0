/*
 * Instant action that makes the player leave the tournament read from its input, logging the
 * tournament's name against this game object first. Validate adds the tournament field's checks to
 * those of the base class.
 */
using EldeVia;
using EldeVia.CAT;
using Treatfighter.Models;
using ChimaeraPlatform.Models;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.UI;

[CATegory("Action/TreatFighter")]
public class LeaveTournamentAction : CATInstantAction 
{
	public TournamentValue tournament;
	
    #region Inputs
	#endregion

	#region Outputs
	#endregion

	protected override void DoAction(CATContext context)
	{
        Debug.Log("Leaving tournament: " + tournament.GetValue(context).Name, gameObject);
        // The input is resolved a second time here instead of reusing the value resolved for the
        // log.
        tournament.GetValue(context).Leave();
	}
	
	public override List<ValidationResult> Validate()
	{
	    var results = base.Validate();
        results.AddRange(ValidateField("tournament"));

	    return results;
	}
}
