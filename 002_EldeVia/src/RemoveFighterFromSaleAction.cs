/*
 * Instant action that takes a fighter off sale by calling Cancel on the for-sale entry read from
 * its input, then logs the name of the listed fighter.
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
public class RemoveFighterFromSaleAction : CATInstantAction 
{
	public FighterForSaleValue fighter;
	
    #region Inputs
	#endregion

	#region Outputs
	#endregion

	protected override void DoAction(CATContext context)
	{
        fighter.GetValue(context).Cancel();

        Debug.Log("Removing fighter for sale! " + fighter.GetValue(context).Fighter.Name);
	}
}
