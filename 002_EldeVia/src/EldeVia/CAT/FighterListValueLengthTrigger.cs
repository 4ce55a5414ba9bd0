/*
 * Fires when the number of Fighters in a target list value starts or stops meeting an integer
 * comparison. It subscribes to change notifications from the target value and re-counts the list
 * on each one. It compares the count with compareTo and range through ComparisonUtilities. An
 * optional start check runs the same path, and Fire is called only when the triggered state would
 * change.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT.Values;
using Treatfighter.Models;

namespace EldeVia.CAT
{

    [CATegory("Trigger/TreatFighter")]
    [CATDescription("Triggers if the target list length fulfils the comparison type of the comparison value.",
        new string[]
        {
            "target: The target Fighter to compare.",
            "comparison: The type of comparison to make.",
            "compareTo: The value the target should be compared against."
        })]
    public class FighterListValueLengthTrigger : CATrigger
    {
        [Tooltip("The target Fighter list to compare.")]
        public FighterListValue target;

        [Tooltip("The type of comparison to make.")]
        public ComparisonType comparison;

        [Tooltip("The value the target should be compared against.")]
        public IntegerValue compareTo;

        // This is the third argument to the comparison, used by range-type comparison modes.
        // Validate checks it along with target and compareTo.
        public IntegerValue range;

        // This is the target's change subscription, kept so StopListening can remove it.
        private EventSubscription subscription;

        public override Deferred StartListening(CATContext context, TriggerCallback callback)
        {
            if (IsListening == true)
            {
                return base.StartListening(context, callback);
            }

            Deferred result = base.StartListening(context, callback);

            // Every notification from the target value re-runs Check with the same context
            // captured at start.
            subscription = this.target.Subscribe(context, (obj) =>
            {
                Check(context, obj);

            });

            if (this.checkOnStart == true)
            {
                // The start check passes a null event because Check never reads its event
                // argument.
                this.Check(context, null);
            }

            return result;
        }

        private void Check(CATContext context, CATEvent obj)
        {
            // The list, compareTo and range are read fresh on each check, so changes to any of
            // them are picked up at the next notification.
            List<Fighter> fighters = this.target.GetValue(context);

            int v2 = this.compareTo.GetValue(context);

            int r = this.range.GetValue(context);

            int v1 = 0;

            // A null list counts as length 0, the same as an empty list.
            if (fighters != null)
            {
                v1 = fighters.Count;
            }

            // A passing comparison fires true only if not triggered, and a failing one fires false
            // only if triggered. Both fire with an empty target list.
            if (ComparisonUtilities.Compare(this.comparison, v1, v2, r) == true)
            {
                if (this.triggered == false)
                {
                    this.Fire(true, new List<GameObject>());
                }
            }
            else
            {
                if (this.triggered == true)
                {
                    this.Fire(false, new List<GameObject>());
                }
            }
        }

        public override void StopListening()
        {
            if (IsListening == false)
            {
                return;
            }

            if (subscription != null)
            {
                subscription.Unsubscribe();
            }

            base.StopListening();
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();

            results.AddRange(this.ValidateField("target"));
            results.AddRange(this.ValidateField("compareTo"));
            results.AddRange(this.ValidateField("range"));

            return results;
        }
    }
}
