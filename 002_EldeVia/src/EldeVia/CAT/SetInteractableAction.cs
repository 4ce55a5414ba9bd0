/*
 * Toggles whether UI elements accept input, covering both Selectable controls and CanvasGroups on
 * each target. DoAction remembers every previous interactable flag before overwriting it, Revert
 * puts those flags back, and Cleanup drops the records.
 */
using System;
using System.Collections.Generic;
using EldeVia.CAT.Values;
using UnityEngine;
using UnityEngine.UI;

namespace EldeVia.CAT {
    /// <summary>
    /// The SetInteractableAction sets whether a UI element can be interacted with by the player.
    /// </summary>
    [CATegory("Action/UI")]
    [CATDescription(
        "Sets whether a control can be interacted with.",
        "target: The control to change.",
        "isInteractable: Whether to set it interactable or not.",
        "revertOnStop: Whether to revert this action when it is stopped."
    )]
    public class SetInteractableAction : CATRevertOnStopAction {
        /// <summary>
        /// The control to change.
        /// </summary>
        [Tooltip("The control to change.")]
        public CATarget target;

        /// <summary>
        /// Whether to set it interactable or not.
        /// </summary>
        [Tooltip("Whether to set it interactable or not.")]
        public BoolValue isInteractable;

        /// <summary>
        /// Previous interactable flag per Selectable, filled in DoAction and read by Revert;
        /// cgTargets holds the same for CanvasGroups.
        /// </summary>
        Dictionary<Selectable, bool> selectableTargets;
        Dictionary<CanvasGroup, bool> cgTargets;
        /// <summary>
        /// Both dictionaries are rebuilt on each call, so Revert only undoes the most recent run.
        /// </summary>
        protected override void DoAction(CATContext context) {
            selectableTargets = new Dictionary<Selectable, bool>();
            cgTargets = new Dictionary<CanvasGroup, bool>();

            target.WithTargets(context, obj => {
                var sel = obj.GetComponent<Selectable>();
                var cg = obj.GetComponent<CanvasGroup>();
                // An object carrying both a Selectable and a CanvasGroup has both changed, each
                // recorded separately. Dictionary.Add requires each component to be reached at
                // most once per run, because a repeated key throws.
                if (sel != null) {
                    selectableTargets.Add(sel, sel.interactable);
                    sel.interactable = isInteractable.GetValue(context);
                }
                if (cg != null) {
                    cgTargets.Add(cg, cg.interactable);
                    cg.interactable = isInteractable.GetValue(context);
                }
            });
        }

        /// <summary>
        /// Restores each component from its own record, which relies on DoAction having filled both
        /// dictionaries first.
        /// </summary>
        protected override void Revert() {
            foreach (var sel in selectableTargets.Keys) {
                sel.interactable = selectableTargets[sel];
            }
            foreach (var cg in cgTargets.Keys) {
                cg.interactable = cgTargets[cg];
            }
        }

        /// <summary>
        /// After Cleanup both records are gone, so Revert has nothing to read until DoAction runs
        /// again.
        /// </summary>
        protected override void Cleanup() {
            selectableTargets = null;
            cgTargets = null;
        }

        public override List<ValidationResult> Validate() {
            List<ValidationResult> errors = base.Validate();

            errors.AddRange(ValidateField("target"));
            errors.AddRange(ValidateField("isInteractable"));

            return errors;
        }
    }
}
