/*
 * Watches a target vector and fires the trigger when a test against a comparison vector starts or
 * stops holding. Equal and NotEqual compare the vectors directly. Magnitude, DotProduct and
 * Distance reduce the vectors to one number, which scalarComparison then compares with scalar,
 * using range for InRange. A change to any of the four values runs the test again, and only a
 * change of outcome fires.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EldeVia.CAT
{
    [CATegory("Trigger/Values")]
    [CATDescription("Triggers if the target value fulfils the comparison type of the comparison value.",
    "target: The target vector to compare.",
    "comparisonType: The type of comparison to make.",
    "comparison: The vector value the target should be compared against.",
    "scalarComparison: Comparison for magnitude, dot product, and distance.",
    "scalar: Used for scalar comparison.",
    "range: If using the Range Comparison Type, the range in which the target value must be compared to the comparison value."
    )]
    public class Vector3ValueTrigger : CATrigger
    {
        [Tooltip("The target vector to compare.")]
        public Values.Vector3Value target = new Values.Vector3Value(CATargetType.Owner);

        [Tooltip("The vector that will be compared against.")]
        public Values.Vector3Value comparison;

        [Tooltip("The type of comparison to make.")]
        public VectorComparisonType comparisonType;

        [Tooltip("Comparison for magnitude, dot product, and distance.")]
        public ComparisonType scalarComparison;

        [Tooltip("Used for scalar comparison")]
        public Values.FloatValue scalar;
        /// <summary>
        /// Used only by InRange, as the largest allowed difference from scalar.
        /// </summary>
        [Tooltip("Range used for scalar comparison")]
        public Values.FloatValue range;

        /// <summary>
        /// Handles for the four subscriptions; null entries are skipped on stop.
        /// </summary>
        private List<EventSubscription> subscriptions;
        /// <summary>
        /// The context from StartListening, kept because HandleEvent receives only the event.
        /// </summary>
        private CATContext context;

        public override Deferred StartListening(CATContext context, TriggerCallback callback)
        {
            // When already listening, only the base call runs and no subscriptions are added.
            if (IsListening)
            {
                return base.StartListening(context, callback);
            }
            Deferred deferred = base.StartListening(context, callback);

            subscriptions = new List<EventSubscription>();
            // Every Fire in this class passes this list, which the class itself never fills.
            newTargets = new List<GameObject>();
            if (checkOnStart)
            {
                if (Check(context))
                {
                    Fire(true, newTargets);
                }
            }

            this.context = context;
            
            subscriptions.Add(target.Subscribe(context, HandleEvent, false));
            subscriptions.Add(comparison.Subscribe(context, HandleEvent, false));
            subscriptions.Add(scalar.Subscribe(context, HandleEvent, false));
            subscriptions.Add(range.Subscribe(context, HandleEvent, false));

            return deferred;
        }

        /// <summary>
        /// Fires true only on a change to met and false only on a change to unmet, judged against
        /// triggered; an unchanged outcome fires nothing.
        /// </summary>
        void HandleEvent(CATEvent obj)
        {
            if(Check(context))
            {
                if (!triggered)
                {
                    Fire(true, newTargets);
                }
            }
            else
            {
                if (triggered)
                {
                    Fire(false, newTargets);
                }
            }
        }

        private bool Check(CATContext context)
        {
            Vector3 targetVector = target.GetValue(context);
            Vector3 comparisonVector = comparison.GetValue(context);
            float value = 0f;
            switch (comparisonType)
            {
                // Unity's Vector3 == is approximate, so vectors that differ only by tiny float
                // error count as equal. These two cases skip scalar and range entirely.
                case VectorComparisonType.Equal:
                    return targetVector == comparisonVector;
                case VectorComparisonType.NotEqual:
                    return targetVector != comparisonVector;
                // Magnitude uses only target; comparison is read but ignored.
                case VectorComparisonType.Magnitude:
                    value = targetVector.magnitude;
                    break;
                case VectorComparisonType.DotProduct:
                    value = Vector3.Dot(targetVector, comparisonVector);
                    break;
                case VectorComparisonType.Distance:
                    value = (comparisonVector - targetVector).magnitude;
                    break;

            }
            // A comparisonType outside these cases leaves value at 0 for the scalar test.
            float testValue = scalar.GetValue(context);
            float rangeValue = range.GetValue(context);
            // Equal and NotEqual use exact float equality, unlike the vector cases. For example,
            // target (3,4,0) with Magnitude gives 5; with scalar 6 and range 1.5, InRange holds
            // because |5 - 6| = 1, while GreaterThan does not.
            switch (scalarComparison)
            {
                case ComparisonType.Equal:
                    return testValue == value;
                case ComparisonType.NotEqual:
                    return testValue != value;
                case ComparisonType.GreaterThan:
                    return value > testValue;
                case ComparisonType.LessThan:
                    return value < testValue;
                case ComparisonType.InRange:
                    return System.Math.Abs(value - testValue) <= rangeValue;
                default:
                    Debug.LogWarning("Invalid comparison type!", gameObject);
                    break;
            }
            return false;
        }

        /// <summary>
        /// Unsubscribes the non-null handles. The list is not cleared here, but the next
        /// StartListening replaces it.
        /// </summary>
        public override void StopListening()
        {
            if (!IsListening)
            {
                return;
            }
            for (int i = 0; i < subscriptions.Count; i++)
            {
                if (subscriptions[i] != null)
                {
                    subscriptions[i].Unsubscribe();
                }
            }
            base.StopListening();
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();
            results.AddRange(ValidateField(nameof(target)));
            results.AddRange(ValidateField(nameof(comparison)));
            results.AddRange(ValidateField(nameof(scalar)));
            results.AddRange(ValidateField(nameof(range)));
            
            // Only a literal range below zero is an error; zero passes, and a referenced range is
            // not checked here.
            if(!range.IsReference)
            {
                if(range.value < 0f)
                {
                    results.Add(ValidationResult.Error(this, nameof(range), "Range must be greater than 0."));
                }
            }
            return results;
        }
    }
}
