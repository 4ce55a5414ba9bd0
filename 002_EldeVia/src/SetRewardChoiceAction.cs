/*
 * Instant action that records a reward choice on a sweetener instance by copying the choice's Id
 * into the sweetener's RewardChoiceId; only the Id is stored, not the choice object. Validate adds
 * checks for both input fields to those of the base class.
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
using EldeVia.CAT.Values;
using UnityEngine;
using UnityEngine.UI;


[CATegory("Action/TreatFighter")]
public class SetRewardChoiceAction : CATInstantAction 
{
	public SweetenerInstanceValue sweetener;
	public SweetenerRewardChoiceValue rewardChoice;
	
    #region Inputs
	#endregion

	#region Outputs
	#endregion

	protected override void DoAction(CATContext context)
	{
	    var bpSweetener = sweetener.GetValue(context);
	    var bpReward = rewardChoice.GetValue(context);

        bpSweetener.RewardChoiceId = bpReward.Id;
	}

	public override List<ValidationResult> Validate()
	{
	    var results = base.Validate();
        results.AddRange(ValidateField("sweetener"));
        results.AddRange(ValidateField("rewardChoice"));

	    return results;
	}
}
