/*
 * Instant action that buys a listed fighter by calling Purchase on the for-sale entry, then logs
 * the name of the fighter inside it; the input is resolved again for the log.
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
public class PurchaseFighterAction : CATInstantAction 
{
	public FighterForSaleValue fighterForSale;

    #region Inputs
	#endregion

	#region Outputs
	#endregion

	protected override void DoAction(CATContext context)
	{
        fighterForSale.GetValue(context).Purchase();

        Debug.Log("Purchasing fighter for sale! " + fighterForSale.GetValue(context).Fighter.Name);
	}
}
