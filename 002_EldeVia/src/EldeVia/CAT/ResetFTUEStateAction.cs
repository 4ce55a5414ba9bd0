/*
 * Instant action with no inputs that asks the game service to reset its first-time-user state.
 */
using System;
using EldeVia.CAT;
using UnityEngine;
using Treatfighter.Models;

namespace EldeVia.CAT
{
    [CATegory("Action/TreatFighter")]
    public class ResetFTUEStateAction : CATInstantAction
    {
        protected override void DoAction(CATContext context)
        {
            TreatfighterGameService.Instance.ResetFTUEState();
        }


    }
}
