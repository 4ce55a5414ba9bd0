/*
 * Compares an integer value against another integer, checks again whenever the target, comparison
 * or range value changes, and fires on when the test starts holding and off when it stops. The
 * test is handed to ComparisonUtilities.Compare with the comparison type, both values and the
 * range. On success Check replaces newTargets with a new list of the target value's reference
 * targets. StartListening keeps the context so HandleEvent can run Check again, and StopListening
 * unsubscribes each stored subscription.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace EldeVia.CAT
{
    [CATegory("Trigger/Values")]
    [CATDescription("Triggers if the target value fulfils the comparison type of the comparison value.",
        "target: The target integer to compare.",
        "comparisonType: The type of comparison to make.",
        "comparison: The float value the target should be compared against.",
        "range: If using the Range Comparison Type, the range in which the target value must be compared to the comparison value.")]
    public class IntegerValueTrigger : CATrigger
    {
        [Tooltip("The target integer to compare.")]
        public Values.IntegerValue target = new Values.IntegerValue(CATargetType.Owner);

        [Tooltip("The type of comparison to make.")]
        public ComparisonType comparisonType;

        [Tooltip("The value the target should be compared against.")]
        public Values.IntegerValue comparison;

        [Tooltip("If using the Range Comparison Type, the range in which the target value must be compared to the comparison value.")]
        public Values.IntegerValue range;

        List<EventSubscription> subscriptions;
        CATContext context;

        public override Deferred StartListening(CATContext context, TriggerCallback callback)
        {
            if (IsListening) return base.StartListening(context, callback);
            Deferred deferred = base.StartListening(context, callback);

            // Created fresh on each start; a successful Check replaces it with the current
            // reference targets.
            newTargets = new List<GameObject>();
            subscriptions = new List<EventSubscription>();

            // A failing start check fires nothing, not even off.
            if (checkOnStart && Check(context))
            {
                Fire(true, newTargets);
            }

            // Cached for HandleEvent, which receives only the event.
            this.context = context;

            subscriptions.Add(target.Subscribe(context, HandleEvent));
            subscriptions.Add(comparison.Subscribe(context, HandleEvent));
            subscriptions.Add(range.Subscribe(context, HandleEvent));

            return deferred;
        }

        private void HandleEvent(CATEvent obj)
        {
            // Fires only on a change of state: on when not yet triggered, off only while
            // triggered.
            if (Check(context))
            {
                if (!triggered)
                {
                    Fire(true, newTargets);
                }
            }
            else if (triggered)
            {
                Fire(false, newTargets);
            }
        }

        private bool Check(CATContext context)
        {
            int t1 = target.GetValue(context);
            int t2 = comparison.GetValue(context);

            // The range is read on every check, whichever comparison type is chosen.
            bool success = ComparisonUtilities.Compare(comparisonType, t1, t2, range.GetValue(context));

            if (success)
            {
                // A new list rather than Clear, so a list handed to an earlier Fire is not altered
                // here.
                newTargets = new List<GameObject>();
                if (target.referenceTarget.type != CATargetType.None)
                {
                    newTargets.AddRange(target.referenceTarget.GetTargets(context));
                }

                return true;
            }

            // On failure newTargets is kept, so an off-fire reports the targets from the last
            // passing check.
            return false;
        }

        public override void StopListening()
        {
            if (!IsListening) return;

            for (int x = 0; x < subscriptions.Count; ++x)
            {
                // Null entries are skipped, so a Subscribe that returned null is tolerated.
                if (subscriptions[x] != null)
                {
                    subscriptions[x].Unsubscribe();
                }
            }

            base.StopListening();
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();

            results.AddRange(ValidateField("target"));
            results.AddRange(ValidateField("comparison"));
            results.AddRange(ValidateField("range"));

            return results;
        }
    }
}
