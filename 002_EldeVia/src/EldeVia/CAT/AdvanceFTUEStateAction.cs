using System;
using System.Collections.Generic;
using System.Linq;
using Treatfighter.Models;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.CAT
{
    [CATegory("Action/TreatFighter")]
    public class AdvanceFTUEStateAction : CATInstantAction
    {
        /// <summary>
        /// Moves FTUEState to the next value in Enum.GetValues order, which is by underlying value;
        /// Completed is written back unchanged.
        /// </summary>
        protected override void DoAction(CATContext context)
        {
            var state = TreatfighterGameService.Instance.FTUEState;
            if (state == FTUEState.Completed)
            {
                TreatfighterGameService.Instance.FTUEState = state;
            }
            else
            {
                var values = GetValues<FTUEState>().ToList();
                var position = values.IndexOf(state);
                TreatfighterGameService.Instance.FTUEState = values[position + 1];
            }
        }

        private IEnumerable<T> GetValues<T>()
        {
            return Enum.GetValues(typeof(T)).Cast<T>();
        }
    }
}
