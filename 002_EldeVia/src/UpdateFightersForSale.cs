/*
 * Instant action with no inputs that asks the game service to refresh its list of fighters for
 * sale, the same refresh ListFighterForSaleAction runs after it lists a fighter.
 */
using EldeVia;
using EldeVia.CAT;
using Treatfighter.Models;
using ChimaeraPlatform.Models;
using Newtonsoft.Json;
using System;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.UI;

[CATegory("Action/TreatFighter")]
public class UpdateFightersForSale : CATInstantAction 
{
    #region Inputs
	#endregion

	#region Outputs
	#endregion

	protected override void DoAction(CATContext context)
	{
	    TreatfighterGameService.Instance.UpdateFightersForSale();
	}
}
