/*
 * Calls Stop on the WaypointPathAgent of each resolved target, which fires StoppedPathing and
 * discards the remaining path. Targets without an agent are skipped, and none is added. Validate
 * warns when the target type is None.
 */
using System.Collections.Generic;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.AI
{
    [CATegory("Action/AI"),
        CATDescription("Clears the current waypoint path from an agent.", "target: The target(s) to clear the path of.")]
    public class ClearWaypointDestinationAction : CATInstantAction
    {
        /// <summary>
        /// The target(s) to clear the path of.
        /// </summary>
        [Tooltip("The target(s) to clear the path of.")]
        public CATarget target;


        protected override void DoAction(CATContext context)
        {
            target.WithTargets(context, (obj) =>
            {
                // GetComponent rather than GetOrAddComponent, so clearing never creates an agent
                // on a plain object.
                WaypointPathAgent agent = obj.GetComponent<WaypointPathAgent>();
                if (agent == null)
                {
                    return;
                }
                agent.Stop();
            });
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> problems = base.Validate();
            problems.AddRange(ValidateField("target"));

            if (target != null && target.type == CATargetType.None)
            {
                problems.Add(ValidationResult.Warning(this, "target", "Setting target to None will make this action do nothing."));
            }
            return problems;
        }
    }
}
