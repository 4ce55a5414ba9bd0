/*
 * Fires according to how the game's first-time user experience state compares with a configured
 * value. The state is kept in currentState. It is updated from the data of a global
 * FTUEStateUpdated event, or read fresh from TreatfighterGameService on each OnBlock event. Both
 * enum values are compared as integers through ComparisonUtilities, with range for range-type
 * comparisons. Unlike most triggers here, it fires on every event with the current result, not
 * only on transitions.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using Treatfighter.Models;

namespace EldeVia.CAT
{
    [CATegory("Trigger/TreatFighter")]
    public class FTUEStateTrigger : CATrigger
    {
        [Tooltip("The type of comparison to make.")]
        public ComparisonType comparisonType;
        [Tooltip("The value the CHI should be compared against.")]
        public FTUEStateValue comparison;

        [Tooltip("If using the Range Comparison Type, the range in which the CHI value must be compared to the comparison value.")]
        public IntegerValue range;

        private List<EventSubscription> subscriptions = null;
        private CATContext context = null;
        /// <summary>
        /// This is the left-hand side of each check. It is set before every Check call, by the
        /// start check or by HandleEvent.
        /// </summary>
        private FTUEState currentState;

        public override Deferred StartListening(CATContext context, TriggerCallback callback)
        {
            if (IsListening == true)
            {
                return base.StartListening(context, callback);
            }

            Deferred result = base.StartListening(context, callback);
            
            this.newTargets = new List<GameObject>();

            this.context = context;

            // When checkOnStart is set, the trigger fires once with the current result, whether
            // true or false.
            if(checkOnStart == true)
            {
                currentState = TreatfighterGameService.Instance.FTUEState;

                Fire(Check(context), newTargets);
            }

            // A fresh list is created on each real start, and StopListening unsubscribes and
            // clears all entries.
            subscriptions = new List<EventSubscription>();

            subscriptions.Add(CATEventManager.SubscribeGlobal("FTUEStateUpdated", HandleEvent, false));
            subscriptions.Add(CATEventManager.SubscribeGlobal("OnBlock", (CATEvent evt)=>{
                // OnBlock events carry no FTUE state, so the handler overwrites evt.data with the
                // service's current state. This lets HandleEvent treat both events the same way.
                evt.data = TreatfighterGameService.Instance.FTUEState;
                HandleEvent(evt);
            }, false));

            return result;
        }

        private void HandleEvent(CATEvent evt)
        {
            // evt.data must hold an FTUEState. Any other payload from FTUEStateUpdated makes this
            // cast throw.
            currentState = (FTUEState)evt.data;

            // Both branches fire on every event, so listeners see repeated true or false signals
            // even when the result has not changed.
            if (this.Check(context) == true)
            {
                Fire(true, newTargets);
            }
            else
            {
                Fire(false, newTargets);
            }
        }

        private bool Check(CATContext context)
        {
            FTUEState v2 = this.comparison.GetValue(context);

            // The enums are cast to int, so ordered comparisons follow their underlying numeric
            // values.
            return ComparisonUtilities.Compare(this.comparisonType, (int)currentState, (int)v2, this.range.GetValue(context));
        }


        public override void StopListening()
        {
            if (IsListening == false)
            {
                return;
            }

            if(subscriptions != null && subscriptions.Count > 0)
            {
                subscriptions.ForEach(sub => {
                    sub.Unsubscribe();
                });

                subscriptions.Clear();
            }

            base.StopListening();
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();

            results.AddRange(this.ValidateField("comparison"));
            results.AddRange(this.ValidateField("range"));

            return results;
        }

        /// <summary>
        /// This detaches the event subscriptions when the component is destroyed. StopListening
        /// returns early if the trigger is not listening, so the call does nothing then.
        /// </summary>
        private void OnDestroy()
        {
            this.StopListening();
        }
    }
}
