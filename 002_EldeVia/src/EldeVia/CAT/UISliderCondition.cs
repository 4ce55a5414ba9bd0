/*
 * Reads a Slider's value from the target objects, compares it with a configured value and resolves
 * true or false. Unlike the other float conditions, it compares the two values directly rather
 * than through their difference. If no target has a Slider, the check fails with an exception
 * instead of resolving false.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using CAT = EldeVia.CAT;
using CATValues = EldeVia.CAT.Values;

namespace EldeVia.CAT
{
    /// <summary>
    /// UI Condition for slider values.
    /// </summary>
    [CATegory("Condition/UI")]
    [CATDescription("UI Condition for slider values.",
        "target: The object where the Slider component can be found.",
        "comparison: How to compare the Slider's position to the compare value.",
        "compareValue: Float value to compare against.",
        "rangeValue: Float value only for use with InRange type comparison."
    )]
    public class UISliderCondition : CATCondition
    {
        public UISliderCondition()
        {
        }

        /// <summary>
        /// The object where the Slider component can be found.
        /// </summary>
        [Tooltip("The object where the Slider component can be found.")]
        public CATarget target;

        /// <summary>
        /// How to compare the Slider's position to the compare value.
        /// </summary>
        [Tooltip("How to compare the Slider's position to the compare value.")]
        public ComparisonType comparison;

        /// <summary>
        /// Float value to compare against.
        /// </summary>
        [Tooltip("Float value to compare against.")]
        public CATValues.FloatValue compareValue;

        /// <summary>
        /// Float value only for use with InRange type comparison.
        /// </summary>
        [Tooltip("Float value only for use with InRange type comparison.")]
        public CATValues.FloatValue rangeValue;

        protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
        {
            // NaN marks that no slider has been seen yet; any slider found replaces it.
            float sliderValue = float.NaN;

            // Every target is visited, and each slider found overwrites sliderValue, so with
            // several sliders the last one visited decides.
            target.WithTargets(context, delegate (GameObject obj) {
                Slider slider = obj.GetComponent<Slider>();
                if (slider != null)
                {
                    sliderValue = slider.value;
                }
            });

            if (float.IsNaN(sliderValue))
            {
                // Failing here, rather than succeeding with false, keeps a missing slider apart
                // from a comparison that did not hold.
                return Deferred.Fail(new Exception("No slider in targets"));
            }

            float checkValue = compareValue.GetValue(context);
            // rangeValue is read on every check, though only InRange uses it.
            float checkRange = rangeValue.GetValue(context);

            switch (comparison)
            {
                case CAT.ComparisonType.Equal:
                    if (sliderValue != checkValue)
                    {
                        return Deferred.Succeed(false);
                    }
                    break;
                case CAT.ComparisonType.GreaterThan:
                    if (sliderValue <= checkValue)
                    {
                        return Deferred.Succeed(false);
                    }
                    break;
                case CAT.ComparisonType.InRange:
                    // The bound is strict. A slider at 0.75, compare value 0.5 and range 0.25 give
                    // a distance of 0.25, which is not below 0.25, so the check fails; a range of
                    // 0.3 would pass.
                    if (Math.Abs(sliderValue - checkValue) >= checkRange)
                    {
                        return Deferred.Succeed(false);
                    }
                    break;
                case CAT.ComparisonType.LessThan:
                    if (sliderValue >= checkValue)
                    {
                        return Deferred.Succeed(false);
                    }
                    break;
                case CAT.ComparisonType.NotEqual:
                    if (sliderValue == checkValue)
                    {
                        return Deferred.Succeed(false);
                    }
                    break;
            }

            return Deferred.Succeed(true);
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();
            // Fields are validated together with their current values. A target of type None adds
            // a warning, since no slider could then be found.
            results.AddRange(ValidateField("target", target));
            results.AddRange(ValidateField("compareValue", compareValue));
            results.AddRange(ValidateField("rangeValue", rangeValue));

            if (target.type == CATargetType.None)
            {
                results.Add(ValidationResult.Warning(this, "target", "Target is set to None, which will cause this condition to have no effect."));
            }

            return results;
        }
    }
}
