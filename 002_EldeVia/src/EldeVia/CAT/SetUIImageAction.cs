/*
 * Swaps the sprite on the UI Image of each target, optionally restoring the old sprites later.
 * With revertOnStop off, the action is instant and stops itself inside Run. With it on, the action
 * stays running and Stop writes the recorded sprites back.
 */
using System.Collections.Generic;
using EldeVia.CAT.Values;
using UnityEngine;
using UnityEngine.UI;

namespace EldeVia.CAT {
    /// <summary>
    /// Set the sprite of a target UI Image element.
    /// </summary>
    [CATegory("Action/UI")]
    [CATDescription(
        "Sets the sprite of a UI Image.",
        "target: The object where the Image component can be found.",
        "spriteValue: The new Sprite for the Image.",
        "revertOnStop: If true, the original Sprite will be restored when the action is stopped."
    )]
    public class SetUIImageAction : CATAction {
        /// <summary>
        /// The object where the Image component can be found.
        /// </summary>
        [Tooltip("The object where the Image component can be found.")]
        public CATarget target;

        /// <summary>
        /// The new Sprite for the Image.
        /// </summary>
        [Tooltip("The new Sprite for the Image.")]
        public SpriteValue spriteValue;

        /// <summary>
        /// If true, the original Sprite will be restored when the action is stopped.
        /// </summary>
        [Tooltip("If true, the original Sprite will be restored when the action is stopped.")]
        public bool revertOnStop = false;

        /// <summary>
        /// Sprite each Image had before Run changed it; filled only when revertOnStop is true.
        /// </summary>
        private Dictionary<Image, Sprite> originalValues;

        /// <summary>
        /// revertOnStop alone decides the mode, so IsContinuous and IsInstant are always opposites.
        /// </summary>
        public override bool IsContinuous {
            get { return revertOnStop; }
        }

        public override bool IsInstant {
            get { return !revertOnStop; }
        }

        public override Deferred Run(CATContext context) {
            if (IsRunning) {
                return base.Run(context);
            }

            var a = base.Run(context);

            originalValues = new Dictionary<Image, Sprite>();

            // Targets without an Image are skipped. The indexer assignment replaces an existing
            // entry instead of throwing when the same Image is reached again.
            target.WithTargets(context, obj => {
                var image = obj.GetComponent<UnityEngine.UI.Image>();
                if (image == null) {
                    return;
                }
                if (revertOnStop) {
                    originalValues[image] = image.sprite;
                }

                // The sprite value is evaluated once per Image, inside the loop.
                image.sprite = spriteValue.GetValue(context);
            });

            // In instant mode Stop runs before Run returns; revertOnStop is false then, so Stop
            // restores nothing.
            if (!IsContinuous) {
                Stop();
            }

            return a;
        }

        /// <summary>
        /// Returns false without side effects when the action is not running.
        /// </summary>
        public override bool Stop() {
            if (!IsRunning) {
                return false;
            }
            if (revertOnStop) {
                foreach (var image in originalValues.Keys) {
                    // Unity reports a destroyed Image as null here, so images removed while the
                    // action ran are skipped.
                    if (image != null) {
                        image.sprite = originalValues[image];
                    }
                }
            }

            return base.Stop();
        }

        /// <summary>
        /// ValidateField is given both the field name and its current value here.
        /// </summary>
        public override List<ValidationResult> Validate() {
            var errors = base.Validate();

            errors.AddRange(ValidateField("target", target));
            errors.AddRange(ValidateField("spriteValue", spriteValue));

            if (target.type == CATargetType.None) {
                errors.Add(ValidationResult.Warning(this, "target", "No target is specified, so nothing will happen."));
            }

            return errors;
        }
    }
}
