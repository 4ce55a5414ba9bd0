/*
 * Instant action that sets the game service's first-time-user state to Completed. If the state is
 * already Completed, the action writes the same value back and returns early, so each run leaves
 * the state Completed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EldeVia.CAT;
using UnityEngine;
using Treatfighter.Models;

namespace EldeVia.CAT
{
    [CATegory("Action/TreatFighter")]
    public class SkipFTUEAction : CATInstantAction
    {
        protected override void DoAction(CATContext context)
        {
            var currentFTUEstate = TreatfighterGameService.Instance.FTUEState;

            if(currentFTUEstate == FTUEState.Completed)
            {
                TreatfighterGameService.Instance.FTUEState = currentFTUEstate;
                return;
            }

            TreatfighterGameService.Instance.FTUEState = FTUEState.Completed;
        }

        IEnumerable<T> GetValues<T>()
        {
            return Enum.GetValues(typeof(T)).Cast<T>();
        }
        
    }
}
