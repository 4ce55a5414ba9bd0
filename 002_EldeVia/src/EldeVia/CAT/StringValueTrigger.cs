/*
 * Watches a target string and a compareTo string and fires when the comparison outcome changes:
 * true when it becomes met, false when it stops being met. Events that leave the outcome unchanged
 * fire nothing. Matching can accept containment, and a match on a referenced target collects that
 * reference's objects as the fired targets.
 */
using UnityEngine;
using System.Collections.Generic;

namespace EldeVia.CAT
{
    [CATegory("Trigger/Values")]
    [CATDescription("Fires when the condition to compare the string is met.",
    "target: Target string.",
    "comparison: Type of comparison.",
    "contains: Should the equality test also check for partial contaiment?",
    "compareTo: String to compare target to."
    )]
    public class StringValueTrigger : CATrigger
    {
        [Tooltip("Target string.")]
        public Values.StringValue target = new Values.StringValue(CATargetType.Owner);
        [Tooltip("Type of comparison.")]
        public ComparisonType comparison;

        [Tooltip("Should the equality test also check for partial contaiment?")]
        public bool contains = false;
        [Tooltip("String to compare target to")]
        public Values.StringValue compareTo;

        /// <summary>
        /// Handles from both Subscribe calls; StopListening skips null entries.
        /// </summary>
        private List<EventSubscription> subscriptions;
        
        public override Deferred StartListening(CATContext context, TriggerCallback callback)
        {
            // When already listening, only the base call runs, so subscriptions are never doubled.
            if (IsListening)
            {
                return base.StartListening(context, callback);
            }
            Deferred deferred = base.StartListening(context, callback);

            subscriptions = new List<EventSubscription>();
            // The start check fires with the context's existing targets rather than newTargets, so
            // objects that Compare collects during it are not passed on.
            List<GameObject> previousTargets = context.targets;
            newTargets = new List<GameObject>();
            if (checkOnStart)
            {
                if (Check(context))
                {
                    Fire(true, previousTargets);
                }
            }
            
            // Both handlers reset newTargets, run Check again and fire only on a transition,
            // judged against triggered. With Equal and compareTo "Open", target going from
            // "Closed" to "Open" fires true, another "Open" fires nothing, and a change back fires
            // false.
            subscriptions.Add(target.Subscribe(context, (CATEvent obj) =>
            {
                newTargets = new List<GameObject>();
                bool check = Check(context);
                if(check)
{
                    if (!triggered)
                    {
                        Fire(true, newTargets);
                    }
                }
                else
                {
                    if (triggered)
                    {
                        Fire(false, newTargets);
                    }
                }
            }, false));

            subscriptions.Add(compareTo.Subscribe(context, (CATEvent obj) =>
            {
                newTargets = new List<GameObject>();
                bool check = Check(context);
                if (check)
                {
                    if (!triggered)
                    {
                        Fire(true, newTargets);
                    }
                }
                else
                {
                    if (triggered)
                    {
                        Fire(false, newTargets);
                    }
                }
            }, false));

            return deferred;
        }

        /// <summary>
        /// Equal keeps the match, NotEqual inverts it, and any other type never matches, so under
        /// such a type the trigger never fires true.
        /// </summary>
        private bool Check(CATContext context)
        {
            bool triggered = false;
            switch (comparison)
            {
                case ComparisonType.Equal:
                    triggered = Compare(context);
                    break;
                case ComparisonType.NotEqual:
                    triggered = !Compare(context);
                    break;
            }
            return triggered;
        }

        /// <summary>
        /// A match is ordinal equality or, with contains set, target containing compareTo, which is
        /// the reverse of StringValueAssert's direction: "Gate_01" matches "Gate". Both strings
        /// must be non-null. On a match, a target not bound to the owner adds its reference's
        /// objects to newTargets, even under NotEqual, where Check then reports false.
        /// </summary>
        private bool Compare(CATContext context)
        {
            string targetString = target.GetValue(context);
            string compareToString = compareTo.GetValue(context);
            if (targetString.Equals((compareToString)) || (contains == true && targetString.Contains(compareToString)))
            {
                if(target.referenceTarget.type != CATargetType.Owner)
                {
                    newTargets.AddRange(target.referenceTarget.GetTargets(context));
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Unsubscribes every non-null handle and empties the list before the base stops, so a
        /// later StartListening begins with no subscriptions.
        /// </summary>
        public override void StopListening()
        {
            if (!IsListening)
            {
                return;
            }
            for (int i = 0; i < subscriptions.Count; i++)
            {
                if (subscriptions[i] == null)
                {
                    continue;
                }
                subscriptions[i].Unsubscribe();
            }
            subscriptions.Clear();
            base.StopListening();
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();
            results.AddRange(ValidateField(nameof(target), target));
            results.AddRange(ValidateField(nameof(compareTo), compareTo));
            return results;
        }
    }
}
