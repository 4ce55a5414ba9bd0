/*
 * Writes prefix, body and postfix, joined in that order, into the text of each target, using a UI
 * Text when present and a TextMesh otherwise. With revertOnStop it records each original string.
 * With keepUpdated it subscribes to changes in all three values and rewrites the text on every
 * change. Either option keeps the action running until Stop, which releases the subscriptions and
 * restores recorded strings; with neither, Run stops it before returning.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using EldeVia.CAT.Values;

namespace EldeVia.CAT {
    /// <summary>
    /// Set a Text element to a specific value
    /// </summary>
    [CATegory("Action/UI")]
    [CATDescription(
        "Sets a series of string values to a targeted Text.",
        "target: The object(s) to set the text to.",
        "body: The body of the text.",
        "prefix: Any text to go before the body.",
        "postfix: Any text to go after the body.",
        "revertOnStop: When this action is stopped, should the original value of the target be reset to the target?",
        "keepUpdated: Should the Text on the target be continuously updated?"
    )]
    public class SetUITextAction : CATAction {
        /// <summary>
        /// The object(s) to set the text to.
        /// </summary>
        [Tooltip("The object(s) to set the text to.")]
        public CATarget target;

        /// <summary>
        /// The body of the text.
        /// </summary>
        [Tooltip("The body of the text.")]
        public StringValue body;

        /// <summary>
        /// Any text to go before the body.
        /// </summary>
        [Tooltip("Any text to go before the body.")]
        public StringValue prefix;

        /// <summary>
        /// Any text to go after the body.
        /// </summary>
        [Tooltip("Any text to go after the body.")]
        public StringValue postfix;

        /// <summary>
        /// When this action is stopped, should the origonal value of the target be reset to the target?
        /// </summary>
        [Tooltip("When this action is stopped, should the origonal value of the target be reset to the target?")]
        public bool revertOnStop;

        /// <summary>
        /// Should the Text on the target be continuously updated?
        /// </summary>
        [Tooltip("Should the Text on the target be continuously updated?")]
        public bool keepUpdated;

        /// <summary>
        /// Change subscriptions on prefix, body and postfix, three per target when keepUpdated is
        /// on.
        /// </summary>
        List<EventSubscription> subscriptions;

        /// <summary>
        /// Keyed by object so Text and TextMesh originals share one dictionary; Stop tells them
        /// apart by type.
        /// </summary>
        Dictionary<object, string> originalValues;
        public override bool IsContinuous {
            get { return revertOnStop || keepUpdated; }
        }
        
        public override bool IsInstant {
            get { return !revertOnStop && !keepUpdated; }
        }

        public override Deferred Run(CATContext context) {
            if (IsRunning) {
                return base.Run(context);
            }

            var a = base.Run(context);

            subscriptions = new List<EventSubscription>();
            originalValues = new Dictionary<object, string>();

            target.WithTargets(context, obj => {
                var text = obj.GetComponent<Text>();
                var textm = obj.GetComponent<TextMesh>();
                if (text == null && textm == null) {
                    return;
                }

                // A Text component wins over a TextMesh on the same object; the TextMesh is used
                // only when no Text exists.
                if (text != null) {
                    if (revertOnStop) {
                        originalValues[text] = text.text;
                    }

                    // Example: prefix "HP ", body "40" and postfix "/50" give "HP 40/50".
                    text.text = prefix.GetValue(context) + body.GetValue(context) + postfix.GetValue(context);
                }
                else {
                    if (revertOnStop) {
                        originalValues[textm] = textm.text;
                    }

                    textm.text = prefix.GetValue(context) + body.GetValue(context) + postfix.GetValue(context);
                }

                // Each handler rebuilds the whole string from all three current values, not only
                // the one that changed. It writes to the component captured for this target, so
                // every target stays bound to its own Text or TextMesh.
                if (keepUpdated) {
                    subscriptions.Add(body.Subscribe(context, evt => {
                        if (text != null) {
                            text.text = prefix.GetValue(context) + body.GetValue(context) + postfix.GetValue(context);
                        }
                        else {
                            textm.text = prefix.GetValue(context) + body.GetValue(context) + postfix.GetValue(context);
                        }
                    }));
                    subscriptions.Add(prefix.Subscribe(context, evt => {
                        if (text != null) {
                            text.text = prefix.GetValue(context) + body.GetValue(context) + postfix.GetValue(context);
                        }
                        else {
                            textm.text = prefix.GetValue(context) + body.GetValue(context) + postfix.GetValue(context);
                        }
                    }));
                    subscriptions.Add(postfix.Subscribe(context, evt => {
                        if (text != null) {
                            text.text = prefix.GetValue(context) + body.GetValue(context) + postfix.GetValue(context);
                        }
                        else {
                            textm.text = prefix.GetValue(context) + body.GetValue(context) + postfix.GetValue(context);
                        }
                    }));
                }
            });

            // Only with both options off does Run stop at once, and then there are no
            // subscriptions or originals to undo.
            if (!IsContinuous) {
                Stop();
            }

            return a;
        }

        /// <summary>
        /// Returns false without effect when not running. Subscriptions are released first, so no
        /// change handler writes to the text after it is restored.
        /// </summary>
        public override bool Stop() {
            if (!IsRunning) {
                return false;
            }
            for (var i = 0; i < subscriptions.Count; i++) {
                // Null entries in the list are skipped rather than unsubscribed.
                if (subscriptions[i] == null) {
                    continue;
                }
                subscriptions[i].Unsubscribe();
            }
            // Dropping the list means a fresh one is created on the next Run.
            subscriptions = null;

            if (revertOnStop) {
                foreach (var obj in originalValues.Keys) {
                    // Keys were stored only as Text or TextMesh, so a failed Text cast means the
                    // key is a TextMesh.
                    var txt = obj as Text;
                    if (txt != null) {
                        txt.text = originalValues[txt];
                    }
                    else {
                        var tmsh = obj as TextMesh;
                        tmsh.text = originalValues[tmsh];
                    }
                }
            }

            return base.Stop();
        }

        /// <summary>
        /// Only target, body, prefix and postfix go through ValidateField; a target of type None
        /// adds a warning.
        /// </summary>
        public override List<ValidationResult> Validate() {
            var errors = base.Validate();

            errors.AddRange(ValidateField("target"));
            errors.AddRange(ValidateField("body"));
            errors.AddRange(ValidateField("prefix"));
            errors.AddRange(ValidateField("postfix"));

            if (target.type == CATargetType.None) {
                errors.Add(ValidationResult.Warning(this, "target", "No target is specified, nothing will happen."));
            }

            return errors;
        }
    }
}
