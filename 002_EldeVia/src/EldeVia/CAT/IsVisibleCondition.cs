/*
 * Checks the Renderer on each target for visibility, collects the visible targets and judges their
 * number against the requirement. When the requirement holds, the visible targets are appended to
 * newTargets for later steps. Validation warns when no target is set.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
    /// <summary>
    /// Checks to see if the target(s) are visible to any camera.
    /// </summary>
    [CATegory("Condition/Objects")]
    [CATDescription("Checks to see whether the target(s) are visible to any Cameras.",
        new string[]
        {
            "target: The object(s) to check the visibility of.",
            "evaluationRequirement: Parameters for if the evaluation passes or fails."
        })]
    public class IsVisibleCondition : CATCondition
    {
        [Tooltip("The object(s) to check the visibility of.")]
        public CATarget target;

        // Any by default, so one visible target is enough.
        [Tooltip("Parameters for if the evaluation passes or fails.")]
        public EvaluationRequirement amountVisible = EvaluationRequirement.Any;

        protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
        {
            var result = false;
            var visible = new List<GameObject>();

            target.WithTargets(context, delegate (GameObject obj)
            {
                // Only a Renderer on the object itself is checked; a target without one counts as
                // not visible, so it can make All fail.
                var r = obj.GetComponent<Renderer>();
                // isVisible is true when the renderer is seen by any camera, not by one camera in
                // particular.
                if (r != null && r.isVisible)
                    visible.Add(obj);
            });
            
            switch (amountVisible)
            {
                case EvaluationRequirement.All:
                    // The total comes from a second GetTargets call: with 4 targets and 4 visible,
                    // All succeeds, and with 3 visible it fails.
                    result = visible.Count == target.GetTargets(context).Count;
                    break;
                case EvaluationRequirement.Any:
                    result = visible.Count > 0;
                    break;
                case EvaluationRequirement.None:
                    result = visible.Count == 0;
                    break;
                case EvaluationRequirement.One:
                    result = visible.Count == 1;
                    break;
            }

            // Only the visible targets are passed on, so a successful None check adds nothing.
            if (result)
                newTargets.AddRange(visible);

            return Deferred.Succeed(result);
        }

        /// <summary>
        /// Validate this CATCondition in editor.
        /// </summary>
        public override List<ValidationResult> Validate()
        {
            var results = base.Validate();

            results.AddRange(ValidateField("target"));

            // Ensure target is not none.
            if (target.type == CATargetType.None)
                results.Add(ValidationResult.Warning(this, "target", "No target is specified, nothing will happen."));

            return results;
        }
    }
}
