/*
 * Instant action that registers a new player under the name read from its input, through the game
 * state. Any exception from registration is logged against this game object and is not rethrown,
 * so the action still completes.
 */
using EldeVia;
using EldeVia.CAT;
using Treatfighter.Models;
using ChimaeraPlatform.Models;
using Newtonsoft.Json;
using System;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;
using EldeVia.CAT.Values;
using UnityEngine;
using UnityEngine.UI;

[CATegory("Action/TreatFighter")]
public class RegisterNameAction : CATInstantAction 
{
	public StringValue newName;
	
    #region Inputs
	#endregion

	#region Outputs
	#endregion

	protected override void DoAction(CATContext context)
	{
        try
        {
            TreatfighterGameService.Instance.State.RegisterNewPlayer(newName.GetValue(context));
        }
        catch (Exception e)
        {
            Debug.LogException(e, gameObject);
        }
	}
}
