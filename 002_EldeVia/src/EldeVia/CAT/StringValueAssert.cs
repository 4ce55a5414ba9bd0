/*
 * Asserts a relation between two strings read from the context, and can stay subscribed so that it
 * asserts again when either string changes. With contains set, the test is whether comparison
 * contains target, whatever comparisonType says; otherwise only Equal and NotEqual are tested.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EldeVia.CAT
{
    [CATegory("Assertion/Values")]
    [CATDescription("Checks if the target value fulfils the comparison type of the comparison value.",
    "target: String to compare.",
    "comparison: String to compare against.",
    "compareType: Type of comparison.",
    "contains: Should the equality test also check for partial containment?"
    )]
    public class StringValueAssert : CATAssert
    {
        [Tooltip("String to compare. If invalid reference, assumes empty string.")]
        public Values.StringValue target = new Values.StringValue(CATargetType.Owner);
        [Tooltip("String to compare against. If invalid reference, assumes empty string.")]
        public Values.StringValue comparison = new Values.StringValue(CATargetType.Owner);
        [Tooltip("Type of comparison.")]
        public ComparisonType comparisonType = ComparisonType.Equal;
        [Tooltip("Should the equality test also check for partial containment?")]
        public bool contains = false;

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();
            results.AddRange(ValidateField(nameof(target), target));
            results.AddRange(ValidateField(nameof(comparison), comparison));
            return results;
        }

        /// <summary>
        /// Each path passes its result to Invoke(bool) and then returns that same result.
        /// </summary>
        private bool Check(CATContext context)
        {
            string targetString = target.GetValue(context);
            string comparisonString = comparison.GetValue(context);
            // Containment is case-sensitive: with comparison "EldeVia", target "Elde" gives true
            // and target "elde" gives false.
            if (contains)
            {
                Invoke(comparisonString.Contains(targetString));
                return comparisonString.Contains(targetString);
            }
            // Both cases call Equals on target, so target must be non-null; only NotEqual turns a
            // null comparison into an empty string.
            switch (comparisonType)
            {
                case ComparisonType.Equal:
                    bool equal = targetString.Equals(comparisonString);
                    Invoke(equal);
                    return equal;
                case ComparisonType.NotEqual:
                    if (comparisonString == null)
                    {
                        comparisonString = string.Empty;
                    }

                    bool notEqual = !targetString.Equals(comparisonString);
                    Invoke(notEqual);
                    return notEqual;
            }
            // GreaterThan, LessThan, InRange and any other type assert false.
            Invoke(false);
            return false;
        }

        public override Deferred Assert(CATContext context, bool listen = false)
        {
            // A repeat call that asks to listen while already listening only defers to the base,
            // so no second pair of subscriptions is made.
            if (IsListening && listen)
            {
                return base.Assert(context, listen);
            }

            Deferred deferred = base.Assert(context, listen);
            // The current result is reported immediately, whether or not listen is set.
            bool check = Check(context);
            if (listen)
            {
                // Each later change to either string invokes the assertion again with the context
                // captured here.
                target.Subscribe(context, (CATEvent obj) =>
                {
                    Invoke(context);
                }, false);
                comparison.Subscribe(context, (CATEvent obj) =>
                {
                    Invoke(context);
                }, false);
            }
            return deferred;
        }
    }
}
