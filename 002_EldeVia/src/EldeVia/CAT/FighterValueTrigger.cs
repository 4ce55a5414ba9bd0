/*
 * Fires when a target Fighter value starts or stops matching a reference that holds either one
 * Fighter or a list of Fighters. It subscribes to change notifications from target and
 * re-evaluates on each one, and it can also check once on start. Check normalises the reference
 * into a list and applies the selected ObjectComparisonType. The modes are Equal, NotEqual, In,
 * NotIn and IsNull. Fire is called only when the triggered state would change, always with an
 * empty target list. Comparison types outside these five leave the state untouched.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT.Values;
using Treatfighter.Models;

namespace EldeVia.CAT
{
    [CATegory("Trigger/TreatFighter")]
    [CATDescription("Triggers if the target value fulfils the comparison type of the comparison value.",
        new string[]
        {
            "target: The target Fighter to compare.",
            "comparison: The type of comparison to make.",
            "compareTo: The value the target should be compared against."
        })]
    public class FighterValueTrigger : CATrigger
    {
        [Tooltip("The target Fighter to compare.")]
        public FighterValue target;

        [Tooltip("The type of comparison to make.")]
        public ObjectComparisonType comparison;

        [Tooltip("The value the target should be compared against.")]
        public ValueReference compareTo;

        private EventSubscription subscription;

        public override Deferred StartListening(CATContext context, TriggerCallback callback)
        {
            if (IsListening == true)
            {
                return base.StartListening(context, callback);
            }

            Deferred result = base.StartListening(context, callback);

            // Each notification from the target re-runs Check with the context captured at start.
            subscription = this.target.Subscribe(context, (obj) =>
            {
                Check(context, obj);

            });

            if (this.checkOnStart == true)
            {
                // The start check passes a null event because Check does not read it.
                this.Check(context, null);
            }

            return result;
        }

        private void Check(CATContext context, CATEvent obj)
        {
            Fighter fighter = this.target.GetValue(context);

            // Both forms are read on every check. If compareTo holds one Fighter, the list read is
            // expected to come back null, and the single Fighter is wrapped below.
            Fighter v2 = this.compareTo.GetValue<Fighter>(context);

            List<Fighter> values = this.compareTo.GetValue<List<Fighter>>(context);

            // After this block, values is never null. A single reference of null becomes [null],
            // so Equal passes when the target is also null.
            if (values == null)
            {
                values = new List<Fighter>();

                values.Add(v2);
            }

            List<GameObject> newTargets = new List<GameObject>();

            switch (this.comparison)
            {
                case ObjectComparisonType.Equal:
                    // Equal needs exactly one reference entry. With a reference list [A, B] and
                    // target A, Equal fails even though In would pass.
                    if (values.Count == 1 && values[0] == fighter)
                    {
                        if (this.triggered == false)
                        {
                            this.Fire(true, newTargets);
                        }
                    }
                    else
                    {
                        if (this.triggered == true)
                        {
                            this.Fire(false, newTargets);
                        }
                    }

                    break;
                // The loop stops at the first entry that equals the target, using Fighter's ==
                // operator. An empty reference list never matches.
                case ObjectComparisonType.In:
                    // All switch sections share one scope in C#, which is why this flag and the
                    // one in NotIn have different names.
                    bool found = false;
                    for (int i = 0; i < values.Count; i++)
                    {
                        if (fighter == values[i])
                        {
                            found = true;

                            break;
                        }
                    }

                    if (found == true)
                    {
                        if (this.triggered == false)
                        {
                            this.Fire(true, newTargets);
                        }
                    }
                    else
                    {
                        if (this.triggered == true)
                        {
                            this.Fire(false, newTargets);
                        }
                    }
                    break;
                // IsNull looks only at the target Fighter and ignores compareTo entirely.
                case ObjectComparisonType.IsNull:
                    if (fighter == null)
                    {
                        if (this.triggered == false)
                        {
                            this.Fire(true, newTargets);
                        }
                    }
                    else
                    {
                        if (this.triggered == true)
                        {
                            this.Fire(false, newTargets);
                        }
                    }
                    break;
                case ObjectComparisonType.NotEqual:
                    // NotEqual also needs exactly one entry. With reference [A, B] and target C,
                    // the check fails, and so does an empty list.
                    if (values.Count == 1 && values[0] != fighter)
                    {
                        if (this.triggered == false)
                        {
                            this.Fire(true, newTargets);
                        }
                    }
                    else
                    {
                        if (this.triggered == true)
                        {
                            this.Fire(false, newTargets);
                        }
                    }
                    break;
                // NotIn inverts the In search. An empty reference list counts as not found, so it
                // can fire true.
                case ObjectComparisonType.NotIn:
                    bool f = false;
                    for (int i = 0; i < values.Count; i++)
                    {
                        if (fighter == values[i])
                        {
                            f = true;

                            break;
                        }
                    }

                    if (f == true)
                    {
                        if (this.triggered == true)
                        {
                            this.Fire(false, newTargets);
                        }
                    }
                    else
                    {
                        if (this.triggered == false)
                        {
                            this.Fire(true, newTargets);
                        }
                    }
                    break;
                // Any other comparison type leaves the trigger in its current state.
                default:
                    break;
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

            return results;
        }
    }
}
