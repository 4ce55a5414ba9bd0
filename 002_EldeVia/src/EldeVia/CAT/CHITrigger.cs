/*
 * Polls the player's CHI balance and fires when it starts or stops meeting a configured
 * comparison. While the trigger is listening, a coroutine requests the balance, stores it in
 * lastValue and evaluates Check. Check compares lastValue against comparison, with range used by
 * range-type comparisons, through ComparisonUtilities. HandleEvent fires only on a change of
 * state: true when the check starts passing, false when it stops.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using ChimaeraPlatform;

namespace EldeVia.CAT
{
    [CATegory("Trigger/TreatFighter")]
    public class CHITrigger : CATrigger
    {
        [Tooltip("The type of comparison to make.")]
        public ComparisonType comparisonType;
        [Tooltip("The value the CHI should be compared against.")]
        public FloatValue comparison;

        [Tooltip("If using the Range Comparison Type, the range in which the CHI value must be compared to the comparison value.")]
        public FloatValue range;

        private List<EventSubscription> subscriptions = null;
        private CATContext context = null;
        /// <summary>
        /// Holds the most recent balance reply, and it is the only input Check reads for the
        /// left-hand side of the comparison.
        /// </summary>
        private decimal lastValue = 0;

        public override Deferred StartListening(CATContext context, TriggerCallback callback)
        {
            if (IsListening == true)
            {
                return base.StartListening(context, callback);
            }

            Deferred result = base.StartListening(context, callback);
            
            this.newTargets = new List<GameObject>();

            this.context = context;

            // The polling loop tests IsListening on each pass, so after StopListening it ends at
            // its next loop check rather than at once.
            StartCoroutine(this.UpdateEvent());

            return result;
        }

        private void HandleEvent()
        {
            // Fire is called only on a transition. A passing check while already triggered, or a
            // failing one while not triggered, does nothing.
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
            decimal v1 = 0;

            try
            {
                v1 = lastValue;
            }
            catch
            {
                return true;
            }

            // The float comparison and range values are cast to decimal so that all three operands
            // match the decimal balance.
            decimal v2 = (decimal)this.comparison.GetValue(context);

            return ComparisonUtilities.Compare(this.comparisonType, v1, v2, (decimal)this.range.GetValue(context));
        }

        public override void StopListening()
        {
            if (IsListening == false)
            {
                return;
            }

            base.StopListening();
        }

        IEnumerator UpdateEvent()
        {
            // One WaitForSeconds is reused for every iteration. Each cycle is the balance
            // round-trip plus 2 seconds, so a reply taking 0.5 s gives a check roughly every 2.5
            // s.
            WaitForSeconds wait = new WaitForSeconds(2f);

            while (IsListening)
            {
                Deferred dfrd = new Deferred();

                Chimaera.GetCHIBalanceAsync((balance) => {
                    dfrd.Callback(balance);
                });

                // The coroutine waits on the Deferred, which the balance callback completes with
                // the balance. dfrd.result is read only after that point.
                yield return dfrd;

                // The result is cast to decimal, so the reply has to be a value that casts to
                // decimal.
                this.lastValue = (decimal)dfrd.result;

                this.HandleEvent();

                yield return wait;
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
