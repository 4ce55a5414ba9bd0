/*
 * Fires on whenever a watched UI Toggle changes into the state named by toggleCondition, with the
 * toggle's object as the only target. StartListening finds a Toggle on each resolved target, adds
 * or reuses a UIToggleEvents component there and subscribes OnToggleChanged to its event;
 * StopListening releases those subscriptions. It never fires off.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace EldeVia.CAT
{
    [CATegory("Trigger/UI")]
    [CATDescription("Triggers when the target UI Toggle changes.",
        "target: The object where the UI Toggle can be found.")]
    public class UIToggleTrigger : CATrigger
    {
        [Tooltip("The object where the UI Toggle can be found.")]
        public CATarget target;

        [Tooltip("The state the toggle should be in for the trigger to fire.")]
        public UIToggleState toggleCondition;

        List<EventSubscription> subscriptions;

        public override CATriggerType TriggerType
        {
            get { return CATriggerType.FiresOnOnly; }
        }

        public override Deferred StartListening(CATContext context, TriggerCallback callback)
        {
            if (IsListening) return base.StartListening(context, callback);

            subscriptions = new List<EventSubscription>();

            // Targets without a Toggle component are skipped and get no subscription.
            target.WithTargets(context, (obj) =>
            {
                var toggle = obj.GetComponent<Toggle>();
                if (toggle != null)
                {
                    // Reusing the component means all triggers on the same toggle share one event
                    // source.
                    var toggleEvent = toggle.gameObject.GetOrAddComponent<UIToggleEvents>();

                    subscriptions.Add(toggleEvent.Subscribe(toggleEvent.EventName, OnToggleChanged));
                }
            });

            // The base start runs last, after the subscriptions exist.
            return base.StartListening(context, callback);
        }

        public override void StopListening()
        {
            if (!IsListening) return;

            base.StopListening();

            for (int x = 0; x < subscriptions.Count; ++x)
            {
                subscriptions[x].Unsubscribe();
            }
            subscriptions = null;
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();

            results.AddRange(ValidateField("target", target));

            if (target.type == CATargetType.None)
            {
                results.Add(ValidationResult.Warning(this, "target", "Target is set to None, which will cause this trigger to have no effect."));
            }

            return results;
        }

        private void OnToggleChanged(CATEvent evt)
        {
            var toggle = evt.data as Toggle;
            // Events whose data is not a Toggle are ignored.
            if (toggle == null) return;

            // Each condition rejects the opposite state, and any other toggleCondition fires on
            // every change. Example: with ToggleOn and isOn false, the method returns here.
            if (toggleCondition == UIToggleState.ToggleOff && toggle.isOn) return;
            if (toggleCondition == UIToggleState.ToggleOn && !toggle.isOn) return;

            List<GameObject> targets = new List<GameObject>();
            targets.Add(toggle.gameObject);
            Fire(true, targets);
        }
    }
}
