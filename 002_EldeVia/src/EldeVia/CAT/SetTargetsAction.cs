/*
 * Runs its child actions under a new context built from the incoming one, with targets replaced by
 * those resolved from newTargets, so the incoming context object is not modified here.
 */
using System.Collections.Generic;
using EldeVia.CAT;
using UnityEngine;

namespace EldeVia.CAT
{
    [CATegory("Action/Target Management")]
    [CATDescription("Sets the new target(s) to a list of Actions and runs the Actions.",
        "newTargets: The new targets to set.")]
    public class SetTargetsAction : ActionList
    {
        [Tooltip("The new targets to set.")]
        public CATarget newTargets;

        public override Deferred Run(CATContext context)
        {
            CATContext newContext = new CATContext(context);
            
            // newTargets is resolved against the incoming context before the children see the new
            // one.
            newContext.targets = newTargets.GetTargets(context);
            
            return base.Run(newContext);
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();

            results.AddRange(ValidateField("newTargets"));
            // A None target type only raises a warning, because Run still executes the children.
            if (newTargets.type == CATargetType.None)
            {
                results.Add(ValidationResult.Warning(this, "newTargets", "No new targets are specified, nothing will happen."));
            }

            return results;
        }
    }
}
