/*
 * Watches a GameObject value and compares it with the objects resolved from compareTo, firing on
 * when the chosen relation starts to hold and off when it stops. A change to the target value runs
 * Check, and so does the start when checkOnStart is set; each run resolves both sides again. Only
 * the target value is subscribed to, so a change in what compareTo resolves to is seen only at the
 * next target change. Each case passes its own list to Fire, as noted at the branches.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace EldeVia.CAT
{
    [CATegory("Trigger/Values")]
    [CATDescription("Triggers if the target value fulfils the comparison type of the comparison value.",
        "target: The target GameObject to compare.",
        "comparison: The type of comparison to make.",
        "compareTo: The value the target should be compared against.")]
    public class GameObjectValueTrigger : CATrigger
    {
        [Tooltip("The target GameObject to compare.")]
        public Values.GameObjectValue target = new Values.GameObjectValue(CATargetType.Owner);

        [Tooltip("The type of comparison to make.")]
        public ObjectComparisonType comparison;

        [Tooltip("The value the target should be compared against.")]
        public CATarget compareTo;

        EventSubscription subscription;

        public override Deferred StartListening(CATContext context, TriggerCallback callback)
        {
            if (IsListening) return base.StartListening(context, callback);
            Deferred deferred = base.StartListening(context, callback);

            subscription = target.Subscribe(context, (obj) =>
            {
                // The event is passed on, but Check does not read it.
                Check(context, obj);
            });

            if (checkOnStart)
            {
                // Runs after subscribing, with null because there is no event.
                Check(context, null);
            }

            return deferred;
        }

        private void Check(CATContext context, CATEvent obj)
        {
            var t = target.GetValue(context);
            // compareTo may resolve to any number of objects; Equal and NotEqual need exactly one.
            var c = compareTo.GetTargets(context);

            // This list stays empty for most off-fires and is filled with the target for some
            // fires.
            var list = new List<GameObject>() { };

            switch (comparison)
            {
                case ObjectComparisonType.Equal:
                    // On a match, the compareTo objects themselves are fired. With zero, two or
                    // more compareTo objects the test fails, and if triggered it fires off.
                    if (c.Count == 1 && c[0] == t)
                    {
                        if (!triggered)
                        {
                            Fire(true, c);
                        }
                    }
                    else if (triggered)
                    {
                        Fire(false, list);
                    }
                    break;
                case ObjectComparisonType.In:
                    bool checkIn = false;
                    // A linear scan that stops at the first object equal to the target.
                    for (int x = 0; x < c.Count; ++x)
                    {
                        if (t == c[x])
                        {
                            checkIn = true;
                            break;
                        }
                    }

                    if (checkIn)
                    {
                        if (!triggered)
                        {
                            // In fires on with the target object as the only entry.
                            list.Add(t);
                            Fire(true, list);
                        }
                    }
                    else if (triggered)
                    {
                        Fire(false, list);
                    }
                    break;
                case ObjectComparisonType.IsNull:
                    if (t == null)
                    {
                        if (!triggered)
                        {
                            // Here t is null, so IsNull fires on with an empty list; the off
                            // branch fires with the object that is no longer null.
                            Fire(true, list);
                        }
                    }
                    else if (triggered)
                    {
                        list.Add(t);
                        Fire(false, list);
                    }
                    break;
                case ObjectComparisonType.NotEqual:
                    // NotEqual also needs exactly one compareTo object; zero or several count as
                    // failing, not as unequal.
                    if (c.Count == 1 && c[0] != t)
                    {
                        if (!triggered)
                        {
                            Fire(true, c);
                        }
                    }
                    else if (triggered)
                    {
                        Fire(false, list);
                    }
                    break;
                case ObjectComparisonType.NotIn:
                    // Despite its name, this flag is true when the target is found among the
                    // compareTo objects.
                    bool checkNotIn = false;
                    for (int x = 0; x < c.Count; ++x)
                    {
                        if (t == c[x])
                        {
                            checkNotIn = true;
                            break;
                        }
                    }

                    // The inverse of In: being a member fires off, being absent fires on with the
                    // target object.
                    if (checkNotIn)
                    {
                        if (triggered)
                        {
                            Fire(false, list);
                        }
                    }
                    else if (!triggered)
                    {
                        list.Add(t);
                        Fire(true, list);
                    }
                    break;
            }
        }

        public override void StopListening()
        {
            if (!IsListening) return;

            if (subscription != null)
            {
                subscription.Unsubscribe();
            }

            base.StopListening();
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();

            results.AddRange(ValidateField("target"));
            results.AddRange(ValidateField("compareTo"));

            if (compareTo.type == CATargetType.None)
            {
                results.Add(ValidationResult.Warning(this, "compareTo", "No target is specified, so nothing will happen."));
            }

            return results;
        }
    }
}
