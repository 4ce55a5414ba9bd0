/*
 * Sends a FirstInteraction analytics event for a configured action id, with extra parameters that
 * GetEventData gathers from child value components. When onlyRunOnce evaluates true, a PlayerPrefs
 * flag keyed by the id blocks every send after the first on the same device.
 */
using UnityEngine;
using UnityEngine.Analytics;
using System.Collections.Generic;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
    /// <summary>Sends an FirstInteraction event.</summary>
    [CATegory("Action/Analytics"), CATDescription("Send a FirstInteraction event through analytics.",
        "actionID: Unique identifier for the action.",
        "onlyRunOnce: If set, this event with the given actionID will only be run once per device."),
    ]
    public class AnalyticsFirstInteractionAction : BaseAnalyticsAction
    {
        [Tooltip("Unique identifier for the action.")]
        public StringValue actionID;
        [Tooltip("If set, this event with the given actionID will only be run once per device.")]
        public BoolValue onlyRunOnce;

        protected override void DoAction(CATContext context)
        {
            if (onlyRunOnce.GetValue(context))
            {
                // PlayerPrefs.GetInt returns 0 for a missing key, so an id that was never sent
                // reads as not logged. For actionID "intro" the key is "Analyticsintro".
                int hasBeenLogged = PlayerPrefs.GetInt("Analytics" + actionID.GetValue(context));
                if (hasBeenLogged > 0) return;
                // The flag is written before the event is sent, so it is already set by the time
                // AnalyticsEvent is called.
                PlayerPrefs.SetInt("Analytics" + actionID.GetValue(context), 1);
            }

            AnalyticsEvent.FirstInteraction(actionID.GetValue(context), GetEventData(context));
        }

        public override List<ValidationResult> Validate()
        {
            var results = base.Validate();
            results.AddRange(ValidateField("actionID"));
            results.AddRange(ValidateField("onlyRunOnce"));
            return results;
        }
    }
}
