/*
 * Fires the trigger with the current bool whenever the watched bool value reports a change, and
 * also once at start if checkOnStart is set. StartListening takes the context's targets before
 * subscribing, so every fire uses those same targets. StopListening drops the single subscription
 * before handing back to the base class.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace EldeVia.CAT
{
    [CATegory("Trigger/Values")]
    [CATDescription("Will fire whenever the bool value on this trigger is toggled.",
        "value: The Bool Value that is used to determine if the trigger fires.")]
    public class BoolValueTrigger : CATrigger
    {
        [Tooltip("The Bool Value that is used to determine if the trigger fires.")]
        public Values.BoolValue value = new Values.BoolValue(CATargetType.Owner);

        EventSubscription subscription;

        public override Deferred StartListening(CATContext context, TriggerCallback callback)
        {
            // A second start while already listening skips all setup here and only calls the base,
            // so no second subscription is made.
            if (IsListening) return base.StartListening(context, callback);
            Deferred deferred = base.StartListening(context, callback);

            var targets = context.targets;

            if (checkOnStart)
            {
                Fire(value.GetValue(context), targets);
            }

            // The handler ignores the event payload and reads the value again through the context,
            // so a change to false fires with false.
            subscription = value.Subscribe(context, (obj) =>
            {
                Fire(value.GetValue(context), targets);
            });

            return deferred;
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

            results.AddRange(ValidateField("value"));

            return results;
        }
    }
}
