/*
 * Sends a StoreOpened analytics event that carries only the store type chosen in the inspector,
 * plus any parameters GetEventData collects from child value components.
 */
using UnityEngine;
using UnityEngine.Analytics;
using System.Collections.Generic;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
    /// <summary>Sends an StoreOpened event.</summary>
    [CATegory("Action/Analytics"), CATDescription("Send an StoreOpened event through Unity Analytics.",
        "storeType: The type of store"),
    ]
    public class AnalyticsStoreOpenedAction : BaseAnalyticsAction
    {
        [Tooltip("The type of store")]
        public StoreType storeType;

        protected override void DoAction(CATContext context)
        {
            AnalyticsEvent.StoreOpened(storeType, GetEventData(context));
        }

        public override List<ValidationResult> Validate()
        {
            // storeType is a plain enum, so only the base results are returned.
            var results = base.Validate();
            return results;
        }
    }
}
