/*
 * Reward-choice form of the generic SetValueAction, bound to a SweetenerRewardChoiceValue target
 * that holds a SweetenerRewardChoice.
 */
using EldeVia;
using EldeVia.CAT;
using Treatfighter.Models;
using ChimaeraPlatform.Models;
using Newtonsoft.Json;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.UI;
using EldeVia.CAT.Values;
using TreatFighterCalculator.Models;

[CATegory("Action/TreatFighter")]
public class SetSweetenerRewardSetValueAction : SetValueAction<SweetenerRewardChoiceValue, SweetenerRewardChoice>
{
	
}
