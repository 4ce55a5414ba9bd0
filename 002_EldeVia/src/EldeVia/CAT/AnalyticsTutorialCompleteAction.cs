/*
 * Sends a TutorialComplete analytics event for a tutorial id resolved from the context when the
 * action runs, with extra parameters from GetEventData. Validate checks only the tutorialId field.
 */
using UnityEngine;
using UnityEngine.Analytics;
using System.Collections.Generic;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
    /// <summary>Sends an TutorialComplete event.</summary>
    [CATegory("Action/Analytics"), CATDescription("Send an TutorialComplete event through Unity Analytics.",
        "tutorialId: The name or id of the tutorial"),
    ]
    public class AnalyticsTutorialCompleteAction : BaseAnalyticsAction
    {
        [Tooltip("The name or id of the tutorial")]
        public StringValue tutorialId;

        protected override void DoAction(CATContext context)
        {
            // No once-per-device guard is applied here, so each run sends another event.
            AnalyticsEvent.TutorialComplete(tutorialId.GetValue(context), GetEventData(context));
        }

        public override List<ValidationResult> Validate()
        {
            var results = base.Validate();
            results.AddRange(ValidateField("tutorialId"));
            return results;
        }
    }
}
