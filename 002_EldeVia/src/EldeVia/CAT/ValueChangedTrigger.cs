/*
 * Fires on each time the referenced value reports a modification, with the event's source as the
 * only target. The subscription list is created once with the trigger and reused: StartListening
 * clears and refills it, and StopListening unsubscribes and clears it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace EldeVia.CAT
{
    [CATegory("Trigger/Values")]
    [CATDescription("Subscribes to a value and Fires when it is modified.",
        "target: The value to subscribe to.")]
    public class ValueChangedTrigger : CATrigger
    {
        [Tooltip("The target(s) to subscribe the ValueChanged to. Set to None for a Global Event.")]
        public Values.ValueReference target;

        /// <summary>
        /// Created with the field, so StartListening and StopListening always find a list.
        /// </summary>
        List<EventSubscription> subscriptions = new List<EventSubscription>();

        public override CATriggerType TriggerType
        {
            get { return CATriggerType.FiresOnOnly; }
        }

        public override Deferred StartListening(CATContext context, TriggerCallback callback)
        {
            // While already listening, only the base call runs, so no second subscription is
            // added.
            if (IsListening) return base.StartListening(context, callback);
            Deferred deferred = base.StartListening(context, callback);

            subscriptions.Clear();
            subscriptions.Add(target.Subscribe(context, OnEvent));

            return deferred;
        }

        private void OnEvent(CATEvent evt)
        {
            List<GameObject> targets = new List<GameObject>() { evt.source };
            Fire(true, targets);
        }

        public override void StopListening()
        {
            if (!IsListening) return;

            base.StopListening();

            for (int x = 0; x < subscriptions.Count; ++x)
            {
                // A null entry from Subscribe is skipped.
                if (subscriptions[x] == null) continue;
                subscriptions[x].Unsubscribe();
            }
            subscriptions.Clear();
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();

            results.AddRange(ValidateField("target"));

            return results;
        }
    }
}
