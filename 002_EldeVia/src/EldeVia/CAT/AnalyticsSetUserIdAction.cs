/*
 * Sets the analytics user id from a string resolved from the context each time the action runs.
 * The class derives from CATInstantAction rather than BaseAnalyticsAction, so it sends no event
 * and gathers no child value components.
 */
using UnityEngine;
using UnityEngine.Analytics;
using System.Collections.Generic;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
    /// <summary>Sets the user id for Unity Analytics.</summary>
    [CATegory("Action/Analytics"), CATDescription("Sets the user id or user name for Unity Analytics.",
        "userId: The user id."),
    ]
    public class AnalyticsSetUserIdAction : CATInstantAction
    {
        [Tooltip("The user id.")]
        public StringValue userId;

        protected override void DoAction(CATContext context)
        {
            // The id is resolved from the context on every run and is not cached.
            Analytics.SetUserId(userId.GetValue(context));
        }

        public override List<ValidationResult> Validate()
        {
            var results = base.Validate();
            results.AddRange(ValidateField("userId"));
            return results;
        }
    }
}
