/*
 * Re-points data-bound UI at a different owner and target list. DoAction builds one new context
 * from the current one and hands that same instance to the DataBindBase on each resolved target.
 * No previous context is recorded.
 */
using System.Collections.Generic;
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.CAT {
    /// <summary>
    /// The SetUIContextAction changes the context on any DataBind UI elements.
    /// </summary>
    [CATegory("Action/UI")]
    [CATDescription(
        "Set the context for a UI element (and its children).",
        "target: The UI element(s) to set the context on.",
        "newOwner: The new owner for the context.",
        "newTargets: The new targets for the context."
    )]
    public class SetUIContextAction : CATInstantAction {
        /// <summary>
        /// The UI element(s) to change the context on
        /// </summary>
        [Tooltip("The UI element(s) to set the context on.")]
        public CATarget target;

        /// <summary>
        /// The new context owner
        /// </summary>
        [Tooltip("The new owner for the context.")]
        public CATarget newOwner;

        /// <summary>
        /// The new context targets (usually "Targets")
        /// </summary>
        [Tooltip("The new targets for the context.")]
        public CATarget newTargets;

        protected override void DoAction(CATContext context) {
            // Only the first object resolved by newOwner becomes the owner, while newTargets
            // contributes its full resolved list; both are resolved once, before any UI element is
            // touched.
            var newContext = new CATContext(context, newOwner.First(context), newTargets.GetTargets(context));

            target.WithTargets(context, obj => {
                // Only a DataBindBase on the object itself is used; objects without one are
                // skipped.
                var databind = obj.GetComponent<DataBindBase>();
                if (databind != null) {
                    databind.SetContext(newContext);
                }
            });
        }

        public override List<ValidationResult> Validate() {
            var errors = base.Validate();

            errors.AddRange(ValidateField("target"));
            errors.AddRange(ValidateField("newOwner"));
            errors.AddRange(ValidateField("newTargets"));

            // An empty target is only a warning because the action then does nothing, while an
            // empty newOwner is reported as an error.
            if(target.type == CATargetType.None) {
                errors.Add(ValidationResult.Warning(this, "target", "Setting the target to None will make the action do nothing."));
            }

            if(newOwner.type == CATargetType.None ) {
                errors.Add(ValidationResult.Error(this, "newOwner", "Setting the newOwner to None will cause runtime errors."));
            }

            return errors;
        }
    }
}
