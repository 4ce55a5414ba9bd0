/*
 * Sets the alignment anchor of the UI Text on each target, with an option to put the previous
 * anchors back. With revertOnStop off, the action stops itself inside Run after applying the
 * anchor. With it on, it stays running and Stop restores each recorded anchor. Only
 * UnityEngine.UI.Text is handled, so other text components on a target are left alone.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using EldeVia.CAT.Values;

namespace EldeVia.CAT {
    /// <summary>
    /// Set the allignment of a UI Text element.
    /// </summary>
    [CATegory("Action/UI")]
    [CATDescription(
        "Sets the allignment of a UI Text object.",
        "target: The object(s) to set the text to.",
        "allignment: What the allignment should be set to.",
        "revertOnStop: When this action is stopped, should the original value of the target be reset to the target?",
        "keepUpdated: Should the Text on the target be continuously updated?"
    )]
    public class SetUITextAllignment : CATAction {
        /// <summary>
        /// The object(s) to set the text to.
        /// </summary>
        [Tooltip("The object(s) to set the text to.")]
        public CATarget target;

        /// <summary>
        /// What the allignment should be set to.
        /// </summary>
        [Tooltip("What the allignment should be set to.")]
        public TextAnchor allignment;

        /// <summary>
        /// When this action is stopped, should the origonal value of the target be reset to the target?
        /// </summary>
        [Tooltip("When this action is stopped, should the origonal value of the target be reset to the target?")]
        public bool revertOnStop;

        List<EventSubscription> subscriptions;

        /// <summary>
        /// Previous anchor for each Text changed by Run, recorded only when revertOnStop is true;
        /// the key type is object, but every stored key is a Text.
        /// </summary>
        Dictionary<object, TextAnchor> originalValues;

        /// <summary>
        /// revertOnStop alone decides between continuous and instant mode.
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

            subscriptions = new List<EventSubscription>();
            originalValues = new Dictionary<object, TextAnchor>();

            target.WithTargets(context, obj => {
                var text = obj.GetComponent<Text>();
                if (text != null) {

                    if (revertOnStop) {
                        originalValues[text] = text.alignment;
                    }

                    // Every target with a Text gets the same anchor, such as
                    // TextAnchor.MiddleCenter for centered text.
                    text.alignment = allignment;
                }
            });

            // In instant mode Stop runs before Run returns and restores nothing, because
            // revertOnStop is false.
            if (!IsContinuous) {
                Stop();
            }

            return a;
        }

        /// <summary>
        /// Returns false without effect when not running; otherwise it releases the subscription
        /// list, restores anchors when revertOnStop is set, and stops through the base.
        /// </summary>
        public override bool Stop() {
            if (!IsRunning) {
                return false;
            }
            for (var i = 0; i < subscriptions.Count; i++) {
                if (subscriptions[i] == null) {
                    continue;
                }
                subscriptions[i].Unsubscribe();
            }
            subscriptions = null;

            if (revertOnStop) {
                foreach (var obj in originalValues.Keys) {
                    // Keys that are not a Text are skipped by this cast check.
                    var txt = obj as Text;
                    if (txt != null) {
                        txt.alignment = originalValues[txt];
                    }
                }
            }

            return base.Stop();
        }

        /// <summary>
        /// Only target is checked here, with an extra warning when its type is None.
        /// </summary>
        public override List<ValidationResult> Validate() {
            var errors = base.Validate();

            errors.AddRange(ValidateField("target"));

            if (target.type == CATargetType.None) {
                errors.Add(ValidationResult.Warning(this, "target", "No target is specified, nothing will happen."));
            }

            return errors;
        }
    }
}
