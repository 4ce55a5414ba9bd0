/*
 * Sends a ScreenVisit analytics event. The name comes either from the predefined ScreenName enum
 * or from a free-text string resolved from the context.
 */
using UnityEngine;
using UnityEngine.Analytics;
using System.Collections.Generic;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
    /// <summary>Sends an ScreenVisit event through Unity Analytics.</summary>
    [CATegory("Action/Analytics"), CATDescription("Send an ScreenVisit event through Unity Analytics.",
        "screenName: The screen name to use. Set to None to use custom",
        "customScreenName: The custom screen name to use if screenName is set to None"),
    ]
    public class AnalyticsScreenVisitAction : BaseAnalyticsAction
    {
        [Tooltip("The screen name to use. Set to None to use custom")]
        public ScreenName screenName;
        [Tooltip("The custom screen name to use if screenName is set to None")]
        public StringValue customScreenName;

        protected override void DoAction(CATContext context)
        {
            // ScreenName.None selects the string overload with customScreenName. Any other enum
            // value uses the enum overload, and customScreenName is then never evaluated.
            if (screenName == ScreenName.None) AnalyticsEvent.ScreenVisit(customScreenName.GetValue(context), GetEventData(context));
            else AnalyticsEvent.ScreenVisit(screenName, GetEventData(context));
        }

        public override List<ValidationResult> Validate()
        {
            var results = base.Validate();
            // screenName is a plain enum and is not passed to ValidateField.
            results.AddRange(ValidateField("customScreenName"));
            return results;
        }
    }
}
