/*
 * Instant action that buys the sweetener blueprint read from its sweetener input by calling its
 * Purchase, with no other step. Validate adds the sweetener field's checks to those of the base
 * class.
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
public class PurchaseSweetenerAction : CATInstantAction 
{
	public SweetenerBlueprintValue sweetener;
	
    #region Inputs
	#endregion

	#region Outputs
	#endregion

	protected override void DoAction(CATContext context)
	{
        sweetener.GetValue(context).Purchase();
	}
	
	public override List<ValidationResult> Validate()
	{
	    var results = base.Validate();
        results.AddRange(ValidateField("sweetener"));

	    return results;
	}
}
