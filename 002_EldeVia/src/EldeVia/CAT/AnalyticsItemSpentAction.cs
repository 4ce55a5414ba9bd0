/*
 * Sends an ItemSpent analytics event. currencyType is a plain enum chosen in the inspector. The
 * other arguments are value objects resolved from the CATContext when the action runs, and
 * GetEventData adds parameters taken from child value components.
 */
using UnityEngine;
using UnityEngine.Analytics;
using System.Collections.Generic;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
    /// <summary>Sends a ItemSpent event.</summary>
    [CATegory("Action/Analytics"), CATDescription("Send an ItemSpent event through Unity Analytics.",
        "currencyType: The currency type used on the item.",
        "transactionContext: The context context the item was acquired in",
        "price: The price of the purchase",
        "itemId: The id of the item purchased",
        "itemType: The type of the item purchased",
        "level: The level where the item was acquired",
        "transactionId: The transaction id which can be used to group multiple purchases together."),
    ]
    public class AnalyticsItemSpentAction : BaseAnalyticsAction
    {
        /// <summary>
        /// Unlike the other inputs, this enum is not a context value. It is fixed for each action
        /// instance and is not passed to ValidateField.
        /// </summary>
        [Tooltip("The context context the item was acquired in")]
        public AcquisitionType currencyType;
        [Tooltip("The context context the item was acquired in")]
        public StringValue transactionContext;
        /// <summary>
        /// Resolved through GetValue on every run and passed as the quantity spent.
        /// </summary>
        [Tooltip("The quantity of the item that was spent")]
        public FloatValue amount;
        [Tooltip("The id of the item purchased")]
        public StringValue itemId;
        [Tooltip("The type of the item purchased")]
        public StringValue itemType;
        [Tooltip("The level where the item was acquired")]
        public StringValue level;
        [Tooltip("The transaction id which can be used to group multiple purchases together.")]
        public StringValue transactionId;

        protected override void DoAction(CATContext context)
        {
            // Argument order follows AnalyticsEvent.ItemSpent: currency type, transaction context,
            // amount, item id, item type, level, transaction id, then event data.
            AnalyticsEvent.ItemSpent(currencyType, transactionContext.GetValue(context), amount.GetValue(context), itemId.GetValue(context), itemType.GetValue(context), level.GetValue(context), transactionId.GetValue(context), GetEventData(context));
        }

        public override List<ValidationResult> Validate()
        {
            // Base results come first, then the per-field results, appended in the order listed.
            var results = base.Validate();
            results.AddRange(ValidateField("transactionContext"));
            results.AddRange(ValidateField("price"));
            results.AddRange(ValidateField("itemId"));
            results.AddRange(ValidateField("itemType"));
            results.AddRange(ValidateField("level"));
            results.AddRange(ValidateField("transactionId"));
            return results;
        }
    }
}
