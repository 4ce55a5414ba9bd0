/*
 * Closes the generic AddToList over Fighter, FighterValue and FighterListValue, adding no members.
 */
using Treatfighter.Models;
using EldeVia.CAT.Values;
using UnityEngine;

public class AddFighterToFighterListAction : AddToList<Fighter, FighterValue, FighterListValue>
{
    
}
