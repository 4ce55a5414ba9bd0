/*
 * Fires on when a toggle with the configured name becomes one of the active toggles of a watched
 * ToggleGroup, and off when it stops being one. StartListening finds a ToggleGroup on each
 * resolved target, adds or reuses a UIToggleGroupEvents component there, gives it the toggle name
 * and subscribes to its event. OnToggleGroupChanged then scans the group's active toggles and
 * reads the name through the context cached at start. StopListening clears that cache and releases
 * the subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace EldeVia.CAT
{
    [CATegory("Trigger/UI")]
    [CATDescription("Triggers when a specific Toggle from a Toggle Group is switched on.",
        "target: The object where the Toggle Group component can be found.")]
    public class UIToggleGroupTrigger : CATrigger
    {
        [Tooltip("The object where the Toggle Group component can be found.")]
        public CATarget target;

        [Tooltip("The name of the toggle that should be on for the trigger to fire.")]
        public Values.StringValue toggleName;

        List<EventSubscription> subscriptions;
        List<UIToggleGroupEvents> toggleGroupEvents;

        CATContext cachedContext;

        public override CATriggerType TriggerType
        {
            get { return CATriggerType.FiresOnAndOff; }
        }

        public override Deferred StartListening(CATContext context, TriggerCallback callback)
        {
            if (IsListening) return base.StartListening(context, callback);

            // Kept for OnToggleGroupChanged, which receives only the event.
            cachedContext = context;

            subscriptions = new List<EventSubscription>();
            toggleGroupEvents = new List<UIToggleGroupEvents>();

            target.WithTargets(context, (obj) =>
            {
                var toggleGroup = obj.GetComponent<ToggleGroup>();
                if (toggleGroup != null)
                {
                    // An existing events component is reused, so triggers watching the same group
                    // share it, and the last one started sets its toggleName.
                    var toggleGroupEvent = toggleGroup.gameObject.GetOrAddComponent<UIToggleGroupEvents>();
                    toggleGroupEvent.toggleName = toggleName.value;

                    subscriptions.Add(toggleGroupEvent.Subscribe(toggleGroupEvent.EventName, OnToggleGroupChanged));
                    toggleGroupEvents.Add(toggleGroupEvent);
                }
            });

            // The base start runs only after subscribing, and its deferred is returned.
            return base.StartListening(context, callback);
        }

        public override void StopListening()
        {
            if (!IsListening) return;

            base.StopListening();

            cachedContext = null;

            for (int x = 0; x < subscriptions.Count; ++x)
            {
                subscriptions[x].Unsubscribe();
            }
            subscriptions = null;
            toggleGroupEvents = null;
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();

            results.AddRange(ValidateField("target", target));
            results.AddRange(ValidateField("toggleName", toggleName));

            if (target.type == CATargetType.None)
            {
                results.Add(ValidationResult.Warning(this, "target", "Target is set to None, which will cause this trigger to have no effect."));
            }

            return results;
        }

        private void OnToggleGroupChanged(CATEvent evt)
        {
            // Events whose data is not a ToggleGroup are ignored.
            var toggleGroup = evt.data as ToggleGroup;
            if (toggleGroup == null) return;

            // The group's own object is the only target, for both on and off fires.
            List<GameObject> targets = new List<GameObject>();
            targets.Add(toggleGroup.gameObject);

            bool correctToggleFound = false;

            foreach (var activeToggle in toggleGroup.ActiveToggles())
            {
                // Compared exactly with the toggle's GameObject name; the name is resolved again
                // on every event.
                if (activeToggle.name == toggleName.GetValue(cachedContext))
                {
                    correctToggleFound = true;
                    break;
                }
            }

            // If no toggle in the group is active, nothing matches, so a triggered state fires
            // off.
            if (correctToggleFound && !triggered)
            {
                Fire(true, targets);
            }
            else if (!correctToggleFound && triggered)
            {
                Fire(false, targets);
            }
        }
    }
}
