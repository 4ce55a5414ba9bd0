/*
 * Fighter-specific form of the generic RemoveFromList action, bound to Fighter items, a
 * FighterValue input and a FighterListValue list.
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
public class RemoveFighterFromFighterListAction : RemoveFromList<Fighter, FighterValue, FighterListValue> 
{

}
