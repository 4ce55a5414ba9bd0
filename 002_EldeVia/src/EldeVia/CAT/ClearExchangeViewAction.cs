/*
 * Marks every sold fighter that has not yet been viewed as viewed, by calling View on each one.
 */
using System;
using System.Linq;
using Treatfighter.Models;
using EldeVia.CAT;
using UnityEngine;

namespace EldeVia.CAT
{
    [CATegory("Action/TreatFighter")]
    public class ClearExchangeViewAction : CATInstantAction
    {
        protected override void DoAction(CATContext context)
        {
            // Loops over a list copy of SoldFighters, so a change to that collection during View
            // does not disturb the loop.
            var fighters = TreatfighterGameService.Instance.State.SoldFighters.ToList();
            var unviewed = fighters.Where(f => !f.Viewed);
            foreach (var sf in unviewed)
            {
                sf.View();
            }
        }
    }
}
