/*
 * Instant action that lists a fighter for sale at a given price, with a duration mapped from a
 * choice index. It then asks the game service to refresh its for-sale list and logs the fighter's
 * name.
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
public class ListFighterForSaleAction : CATInstantAction 
{
	public FighterValue fighter;
	public IntegerValue price;
	public IntegerValue duration;
	
    #region Inputs
	#endregion

	#region Outputs
	#endregion

	protected override void DoAction(CATContext context)
	{
	    var durationValue = GetDurationValue(duration.GetValue(context));

        fighter.GetValue(context).ListForSale(price.GetValue(context), durationValue);
        TreatfighterGameService.Instance.UpdateFightersForSale();

        Debug.Log("Listing fighter for sale! " + fighter.GetValue(context).Name);
	}

    /// <summary>
    /// Maps a choice index to a duration: 0 to 1, 1 to 3, 2 to 5, 3 to 7 and 4 to 14; any other
    /// value, negative included, falls back to 1.
    /// </summary>
    private int GetDurationValue(int val)
    {
        switch (val)
        {
            case 0:
                return 1;
            case 1:
                return 3;
            case 2:
                return 5;
            case 3:
                return 7;
            case 4:
                return 14;
            default:
                return 1;
        }
    }
}
