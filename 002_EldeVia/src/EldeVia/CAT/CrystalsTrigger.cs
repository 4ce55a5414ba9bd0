/*
 * Fires when the player's crystal count starts or stops meeting a configured comparison. The count
 * is read from the current player inventory in TreatfighterGameService's state. It is compared
 * with comparison, using range for range-type comparisons. Unity's Update re-evaluates the check
 * every frame while the trigger is listening, and HandleEvent fires only on transitions.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using Treatfighter.Models;
using ChimaeraWrapper;

namespace EldeVia.CAT
{
    [CATegory("Trigger/TreatFighter")]
    public class CrystalsTrigger : CATrigger
    {
        [Tooltip("The type of comparison to make.")]
        public ComparisonType comparisonType;
        [Tooltip("The value the crystals should be compared against.")]
        public FloatValue comparison;

        [Tooltip("If using the Range Comparison Type, the range in which the crystals value must be compared to the comparison value.")]
        public FloatValue range;

        private List<EventSubscription> subscriptions = null;
        private CATContext context = null;

        public override Deferred StartListening(CATContext context, TriggerCallback callback)
        {
            if (IsListening == true)
            {
                return base.StartListening(context, callback);
            }

            Deferred result = base.StartListening(context, callback);

            this.newTargets = new List<GameObject>();

            this.context = context;

            // On start the trigger fires only when the check already passes. A failing start check
            // fires nothing and leaves the state as the base class set it.
            if (checkOnStart == true &&
                this.Check(context) == true)
            {
                Fire(true, this.newTargets);
            }

            return result;
        }

        private void HandleEvent()
        {
            if (this.Check(context) == true)
            {
                if (triggered == false)
                {
                    Fire(true, newTargets);
                }
            }
            else
            {
                if (triggered == true)
                {
                    Fire(false, newTargets);
                }
            }
        }

        private bool Check(CATContext context)
        {
            // The service state is read directly on each call, so each frame sees the current
            // crystal count without needing an event.
            float v1 = TreatfighterGameService.Instance.State.CurrentPlayerInventory.Crystals;

            float v2 = this.comparison.GetValue(context);

            return ComparisonUtilities.Compare(this.comparisonType, v1, v2, this.range.GetValue(context));
        }

        public override void StopListening()
        {
            if (IsListening == false)
            {
                return;
            }

            base.StopListening();
        }

        /// <summary>
        /// Update is Unity's per-frame callback. Gating it on IsListening keeps the component inert
        /// between StopListening and the next StartListening.
        /// </summary>
        private void Update()
        {
            if (IsListening == true)
            {
                this.HandleEvent();
            }
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();

            results.AddRange(this.ValidateField("comparison"));
            results.AddRange(this.ValidateField("range"));

            return results;
        }
    }
}
