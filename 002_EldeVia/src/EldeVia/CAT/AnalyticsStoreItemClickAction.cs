/*
 * Sends a StoreItemClick analytics event. It carries a store type chosen in the inspector, an item
 * id and an item name resolved from the context, and the extra parameters from GetEventData.
 */
using UnityEngine;
using UnityEngine.Analytics;
using System.Collections.Generic;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
    /// <summary>Sends an StoreItemClick event.</summary>
    [CATegory("Action/Analytics"), CATDescription("Send an StoreItemClick event through Unity Analytics.",
        "storeType: The type of store",
        "itemId: The id of the item clicked",
        "itemName: The name of the item clicked."),
    ]
    public class AnalyticsStoreItemClickAction : BaseAnalyticsAction
    {
        [Tooltip("The type of store")]
        public StoreType storeType;
        [Tooltip("The id of the item clicked")]
        public StringValue itemId;
        [Tooltip("The name of the item clicked")]
        public StringValue itemName;

        protected override void DoAction(CATContext context)
        {
            // storeType is an enum field and is passed directly. The two strings are evaluated in
            // argument order, id first and then name.
            AnalyticsEvent.StoreItemClick(storeType, itemId.GetValue(context), itemName.GetValue(context), GetEventData(context));
        }

        public override List<ValidationResult> Validate()
        {
            var results = base.Validate();
            results.AddRange(ValidateField("itemType"));
            results.AddRange(ValidateField("itemName"));
            return results;
        }
    }
}
