/*
 * Combines child triggers into one. It starts every active child with CheckTrigger as the
 * callback, and each report from a child counts how many children are triggered and tests that
 * count against evaluationRequirement. The list fires on when the requirement is met and it is not
 * yet triggered, and off otherwise, passing on the targets from the reporting child.
 * StartListening returns a DeferredList over the children's deferreds, and StopListening stops the
 * active children before itself.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EldeVia.CAT
{
    [CATegory("Trigger/Utility")]
    [CATAllowSubObjects(typeof(CATrigger))]
    [CATDescription("Combines multiple triggers into one, only firing when the evaluation requirement is met.",
        "evaluationRequirement: Specifies how many child triggers need to be active before firing.")]
    public class TriggerList : CATrigger
    {
        [Tooltip("Specifies how many child triggers need to be active before firing.")]
        public EvaluationRequirement evaluationRequirement = EvaluationRequirement.Any;

        /// <summary>
        /// Count from FilterChildren with no predicate, taken at start; only the All requirement
        /// uses it.
        /// </summary>
        private int triggerCount;

        public override Deferred StartListening(CATContext context, TriggerCallback callback)
        {
            if (IsListening) return base.StartListening(context, callback);

            // The base deferred is dropped; the returned DeferredList covers only the children.
            base.StartListening(context, callback);

            List<Deferred> dlist = new List<Deferred>();

            triggerCount = FilterChildren<CATrigger>().Count;

            var triggers = FilterChildren<CATrigger>(trigger =>
            {
                // Children on inactive objects are neither started nor counted in this result.
                if (!trigger.gameObject.activeSelf) return false;
                dlist.Add(trigger.StartListening(context, CheckTrigger));
                return true;
            });

            if (checkOnStart && triggers.Count > 0)
            {
                // isStart lets a failing requirement fire off at start even though the list has
                // never fired, with an empty target list.
                DoCheck(new List<GameObject>(), true);
            }

            return new DeferredList(dlist);
        }

        private void CheckTrigger(CATrigger trigger, bool state, List<GameObject> targets)
        {
            // The child's reported state is ignored; every report counts the triggered children
            // again.
            DoCheck(targets, false);
        }

        private void DoCheck(List<GameObject> targets, bool isStart)
        {
            // Example: with three children and two triggered, length is 2, so Any passes while One
            // and All fail.
            var filteredChildren = FilterChildren<CATrigger>(t => t.Triggered);

            int length = filteredChildren.Count;

            // None passes only when no child is triggered.
            if (length == 0 && evaluationRequirement == EvaluationRequirement.None)
            {
                if (!triggered)
                {
                    Fire(true, targets);
                }
            }
            else if (length > 0 && evaluationRequirement == EvaluationRequirement.Any)
            {
                if (!triggered)
                {
                    Fire(true, targets);
                }
            }
            else if (length == 1 && evaluationRequirement == EvaluationRequirement.One)
            {
                if (!triggered)
                {
                    Fire(true, targets);
                }
            }
            else if (length == triggerCount && evaluationRequirement == EvaluationRequirement.All)
            {
                if (!triggered)
                {
                    Fire(true, targets);
                }
            }
            else if (triggered || isStart)
            {
                Fire(false, targets);
            }
        }

        public override void StopListening()
        {
            // Walks the direct children by transform and skips those without a CATrigger or on
            // inactive objects, the same ones the start skips.
            for (int x = 0; x < transform.childCount; ++x)
            {
                var trigger = transform.GetChild(x).GetComponent<CATrigger>();

                if (trigger == null) continue;
                if (!trigger.gameObject.activeSelf) continue;

                trigger.StopListening();
            }

            base.StopListening();
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();

            // Counts active direct children that carry a CATrigger, to warn when there are none.
            int length = 0;
            for (int x = 0; x < transform.childCount; ++x)
            {
                var trigger = transform.GetChild(x).GetComponent<CATrigger>();

                if (trigger == null) continue;
                if (!trigger.gameObject.activeSelf) continue;

                length++;
            }

            if (length == 0)
            {
                results.Add(ValidationResult.Warning(this, string.Empty, "No child triggers have been added. This is probably not what you want."));
            }

            return results;
        }
    }
}
