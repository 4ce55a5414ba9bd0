/*
 * Instant action that buys the crystal bundle read from its input by calling the bundle's
 * Purchase, and lets any exception from Purchase propagate. Validate adds the bundle field's
 * checks to those of the base class.
 */
using EldeVia;
using EldeVia.CAT;
using Treatfighter.Models;
using ChimaeraPlatform.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.UI;

[CATegory("Action/TreatFighter")]
public class PurchaseCrystalsAction : CATInstantAction 
{
	public CrystalBundleValue bundle;
	
    #region Inputs
	#endregion

	#region Outputs
	#endregion

	protected override void DoAction(CATContext context)
	{
        bundle.GetValue(context).Purchase();
	}
	
	public override List<ValidationResult> Validate()
	{
	    var results = base.Validate();
        results.AddRange(ValidateField("bundle"));

	    return results;
	}
}
