/*
 * Sends an IAPTransaction analytics event. Each of its six arguments is resolved from the current
 * CATContext at run time, and the dictionary built by GetEventData from child value components
 * follows them. Validate checks the same six fields by their name strings, so renaming a field
 * means changing its string there too.
 */
using UnityEngine;
using UnityEngine.Analytics;
using System.Collections.Generic;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
    /// <summary>Send an IAPTransaction event through Unity Analytics.</summary>
    [CATegory("Action/Analytics"), CATDescription("Send an IAPTransaction event through Unity Analytics.",
        "transactionContext: The context context the item was acquired in",
        "price: The price of the purchase",
        "itemId: The id of the item purchased",
        "itemType: The type of the item purchased",
        "level: The level where the item was acquired",
        "transactionId: The transaction id which can be used to group multiple purchases together."),
    ]
    public class AnalyticsIAPTransactionAction : BaseAnalyticsAction
    {
        [Tooltip("The context context the item was acquired in")]
        public StringValue transactionContext;
        [Tooltip("The price of the purchase")]
        public FloatValue price;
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
            // Arguments are passed by position in the order AnalyticsEvent.IAPTransaction takes
            // them: context, price, item id, item type, level, transaction id, then the extra
            // event data. Several are strings, so swapping two of them would send each value under
            // the other parameter.
            AnalyticsEvent.IAPTransaction(transactionContext.GetValue(context), price.GetValue(context), itemId.GetValue(context), itemType.GetValue(context), level.GetValue(context), transactionId.GetValue(context), GetEventData(context));
        }

        /// <summary>
        /// Starts from the base results and appends what ValidateField returns for each value
        /// field, looked up by its field name string.
        /// </summary>
        public override List<ValidationResult> Validate()
        {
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
