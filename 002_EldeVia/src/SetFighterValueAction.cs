/*
 * Fighter-specific form of the generic SetValueAction, bound to a FighterValue target that holds a
 * Fighter.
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
using EldeVia.CAT.Values;

[CATegory("Action/TreatFighter")]
public class SetFighterValueAction : SetValueAction<FighterValue, Fighter>
{
	
}
