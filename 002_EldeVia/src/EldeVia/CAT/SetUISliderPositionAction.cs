/*
 * Moves the Slider and Scrollbar components on each target to one value, optionally restoring them
 * later. When revertOnStop is set, Run records the previous values per component type before
 * assigning the new one. Without it, the action stops itself before returning; with it, Stop
 * writes the recorded values back.
 */
using System.Collections.Generic;
using EldeVia.CAT.Values;
using UnityEngine;
using UnityEngine.UI;

namespace EldeVia.CAT {
    /// <summary>
    /// Set a UI Slider (or Scrollbar) to a position.
    /// </summary>
    [CATegory("Action/UI")]
    [CATDescription(
        "Sets the position of a UI Slider or Scrollbar.",
        "target: The object where the Slider or Scrollbar component can be found.",
        "floatValue: The new value for the Slider/Scrollbar.",
        "revertOnStop: If true, the original value will be restored when the action is stopped."
    )]
    public class SetUISliderPositionAction : CATAction {
        /// <summary>
        /// The object where the Slider or Scrollbar component can be found.
        /// </summary>
        [Tooltip("The object where the Slider or Scrollbar component can be found.")]
        public CATarget target;

        /// <summary>
        /// The new value for the Slider/Scrollbar.
        /// </summary>
        [Tooltip("The new value for the Slider/Scrollbar.")]
        public FloatValue floatValue;

        /// <summary>
        /// If true, the original value will be restored when the action is stopped.
        /// </summary>
        [Tooltip("If true, the original value will be restored when the action is stopped.")]
        public bool revertOnStop = false;

        /// <summary>
        /// Previous values keyed by component, held in two dictionaries since Slider and Scrollbar
        /// are separate types with their own value properties.
        /// </summary>
        Dictionary<Slider, float> originalSliderValues;
        Dictionary<Scrollbar, float> originalScrollValues;

        /// <summary>
        /// revertOnStop makes the action continuous; otherwise it is instant.
        /// </summary>
        public override bool IsContinuous {
            get {
                return revertOnStop;
            }
        }

        public override bool IsInstant {
            get {
                return !revertOnStop;
            }
        }

        public override Deferred Run(CATContext context) {
            if (IsRunning) {
                return base.Run(context);
            }

            var a = base.Run(context);

            originalSliderValues = new Dictionary<Slider, float>();
            originalScrollValues = new Dictionary<Scrollbar, float>();

            target.WithTargets(context, obj => {
                var slider = obj.GetComponent<Slider>();
                var scrollbar = obj.GetComponent<Scrollbar>();
                // An object with neither component is skipped; an object with both has both set to
                // the same value.
                if (slider == null && scrollbar == null) {
                    return;
                }
                if(slider != null) {
                    if (revertOnStop) {
                        originalSliderValues[slider] = slider.value;
                    }
                    // floatValue is evaluated separately for each component, just before
                    // assignment.
                    slider.value = floatValue.GetValue(context);
                }
                if(scrollbar != null) {
                    if (revertOnStop) {
                        originalScrollValues[scrollbar] = scrollbar.value;
                    }
                    scrollbar.value = floatValue.GetValue(context);
                }
            });

            // Stop is reached here only in instant mode, where revertOnStop is false and nothing
            // is restored.
            if (!IsContinuous) {
                Stop();
            }

            return a;
        }

        /// <summary>
        /// Returns false without effect when not running; otherwise it restores both kinds of
        /// component from their records when revertOnStop is true, then stops through the base.
        /// </summary>
        public override bool Stop() {
            if (!IsRunning) {
                return false;
            }

            if (revertOnStop) {
                foreach (var element in originalSliderValues.Keys) {
                    element.value = originalSliderValues[element];
                }
                foreach (var element in originalScrollValues.Keys) {
                    element.value = originalScrollValues[element];
                }
            }

            return base.Stop();
        }

        public override List<ValidationResult> Validate() {
            var errors = base.Validate();

            errors.AddRange(ValidateField("target", target));
            errors.AddRange(ValidateField("floatValue", floatValue));

            if (target.type == CATargetType.None) {
                errors.Add(ValidationResult.Warning(this, "target", "No target is specified, so nothing will happen."));
            }

            // This reads the stored value field directly, not a context-evaluated value; 1.5 or
            // -0.2 produce a warning, while 0.5 passes.
            if(floatValue.value < 0f || floatValue.value > 1f) {
                errors.Add(ValidationResult.Warning(this, "floatValue", "Float value must be between 0 and 1."));
            }

            return errors;
        }
    }
}
