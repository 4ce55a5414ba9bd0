/*
 * Listens for a named event, either globally or on every CATEventManager component of the resolved
 * targets, and fires with the event's source as the only target. StartListening builds the
 * subscription list, OnEvent turns each delivery into an on-fire, and StopListening unsubscribes
 * them all and discards the list. It never fires off, matching its FiresOnOnly type.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace EldeVia.CAT
{
    [CATegory("Trigger/Utility")]
    [CATDescription("Subscribes the target(s) to a specified Event and Fires when the specified event Fires.",
        "target: The target(s) to subscribe the Event to. Set to None for a Global Event.",
        "eventName: The name of the Event to subscribe to.")]
    public class EventTrigger : CATrigger
    {
        [Tooltip("The target(s) to subscribe the Event to. Set to None for a Global Event.")]
        public CATarget target;

        [Tooltip("The name of the Event to subscribe to.")]
        public Values.StringValue eventName;

        List<EventSubscription> subscriptions;

        public override CATriggerType TriggerType
        {
            get { return CATriggerType.FiresOnOnly; }
        }

        public override Deferred StartListening(CATContext context, TriggerCallback callback)
        {
            // While already listening, only the base call runs, so subscriptions are not added
            // twice.
            if (IsListening) return base.StartListening(context, callback);
            Deferred deferred = base.StartListening(context, callback);

            subscriptions = new List<EventSubscription>();

            // A target type of None subscribes globally instead of per object.
            if (target.type == CATargetType.None)
            {
                subscriptions.Add(CATEventManager.SubscribeGlobal(eventName.GetValue(context), OnEvent));
            }
            else
            {
                target.WithTargets(context, (obj) =>
                {
                    // One target may carry several managers, and each one gets its own
                    // subscription.
                    var managers = obj.GetComponents<CATEventManager>();

                    foreach (var manager in managers)
                    {
                        // The event name is resolved through the same context for each manager.
                        subscriptions.Add(manager.Subscribe(eventName.GetValue(context), OnEvent));
                    }
                });
            }

            return deferred;
        }

        private void OnEvent(CATEvent evt)
        {
            List<GameObject> targets = new List<GameObject>();
            // The target list holds only the event's source, in both global and per-target mode.
            targets.Add(evt.source);
            Fire(true, targets);
        }

        public override void StopListening()
        {
            if (!IsListening) return;

            for (int x = 0; x < subscriptions.Count; ++x)
            {
                subscriptions[x].Unsubscribe();
            }
            // Nulled after unsubscribing, so the next start builds a fresh list.
            subscriptions = null;

            base.StopListening();
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();

            results.AddRange(ValidateField("target"));
            results.AddRange(ValidateField("eventName"));

            return results;
        }
    }
}
