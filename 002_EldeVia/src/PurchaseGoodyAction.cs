/*
 * Instant action that buys the goody read from its goodie input by calling its Purchase, with no
 * other step. Validate adds the goodie field's checks to those of the base class.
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
public class PurchaseGoodyAction : CATInstantAction 
{
	public GoodyValue goodie;
	
    #region Inputs
	#endregion

	#region Outputs
	#endregion

	protected override void DoAction(CATContext context)
	{
        goodie.GetValue(context).Purchase();
	}
	
	public override List<ValidationResult> Validate()
	{
	    var results = base.Validate();
        results.AddRange(ValidateField("goodie"));

	    return results;
	}
}
