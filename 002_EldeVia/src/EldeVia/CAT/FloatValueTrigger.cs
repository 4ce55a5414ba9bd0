/*
 * Compares a float value against another float, checks again whenever the target, comparison or
 * range value changes, and fires on when the test starts passing and off when it stops. Check
 * works on the difference of the two values and applies the chosen comparison. On success it
 * refills newTargets with the target value's reference targets, and the fire calls pass that list
 * on. The context given to StartListening is stored so that HandleEvent, which receives only the
 * event, can run Check again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace EldeVia.CAT
{
    [CATegory("Trigger/Values")]
    [CATDescription("Triggers if the target value fulfils the comparison type of the comparison value.",
        "target: The target float to compare.",
        "comparisonType: The type of comparison to make.",
        "comparison: The float value the target should be compared against.",
        "range: If using the Range Comparison Type, the range in which the target value must be compared to the comparison value.")]
    public class FloatValueTrigger : CATrigger
    {
        [Tooltip("The target float to compare.")]
        public Values.FloatValue target = new Values.FloatValue(CATargetType.Owner);

        [Tooltip("The type of comparison to make.")]
        public ComparisonType comparisonType;

        [Tooltip("The value the target should be compared against.")]
        public Values.FloatValue comparison;

        [Tooltip("If using the Range Comparison Type, the range in which the target value must be compared to the comparison value.")]
        public Values.FloatValue range;

        List<EventSubscription> subscriptions;
        /// <summary>
        /// Stored by StartListening for HandleEvent; it is set only after the optional start check,
        /// which takes the context as a parameter.
        /// </summary>
        CATContext context;

        public override Deferred StartListening(CATContext context, TriggerCallback callback)
        {
            if (IsListening) return base.StartListening(context, callback);
            Deferred deferred = base.StartListening(context, callback);

            // A new list each start; Check refills it on every success.
            newTargets = new List<GameObject>();

            // The start check fires only on success; a failing value at start fires nothing.
            if (checkOnStart && Check(context))
            {
                Fire(true, newTargets);
            }

            this.context = context;

            subscriptions = new List<EventSubscription>();

            // All three inputs are watched, so a change to the comparison or the range also runs
            // the test again.
            subscriptions.Add(target.Subscribe(context, HandleEvent));
            subscriptions.Add(comparison.Subscribe(context, HandleEvent));
            subscriptions.Add(range.Subscribe(context, HandleEvent));

            return deferred;
        }

        void HandleEvent(CATEvent obj)
        {
            // Fire runs only on a change of state: on when passing and not yet triggered, off when
            // failing while triggered. Repeated events with the same outcome do nothing.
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
            float t1 = target.GetValue(context);
            float t2 = comparison.GetValue(context);

            // Every comparison works on t1 - t2. Example: target 5 and comparison 3 give sub 2,
            // which passes GreaterThan and NotEqual, and passes InRange with range 2.5 (|2| <
            // 2.5), but fails LessThan and Equal.
            float sub = t1 - t2;

            // A comparisonType that no case matches falls through and passes the test.
            switch (comparisonType)
            {
                case ComparisonType.Equal:
                    // Equal and NotEqual compare the floats exactly, with no tolerance; InRange
                    // gives one.
                    if (sub != 0) return false;
                    break;
                case ComparisonType.GreaterThan:
                    if (sub <= 0) return false;
                    break;
                case ComparisonType.InRange:
                    // The range bound is exclusive: with range 1, a difference of exactly 1 fails.
                    if (Math.Abs(sub) >= range.GetValue(context)) return false;
                    break;
                case ComparisonType.LessThan:
                    if (sub >= 0) return false;
                    break;
                case ComparisonType.NotEqual:
                    if (sub == 0) return false;
                    break;
            }

            // Reached only on success. The list is cleared and refilled, so an off-fire reuses the
            // targets from the last passing check.
            newTargets.Clear();
            // With no reference target, newTargets is left empty.
            if (target.referenceTarget.type != CATargetType.None)
            {
                newTargets.AddRange(target.referenceTarget.GetTargets(context));
            }

            return true;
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
