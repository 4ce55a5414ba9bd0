/*
 * Sets walkSpeed on the WaypointPathAgent of each resolved target and skips targets that have
 * none. Validate warns when the target type is None.
 */
using System.Collections.Generic;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.AI
{
    [CATegory("Action/AI"),
        CATDescription("Sets the speed of waypoint path navigation on an agent.", "target: The target(s) to set the speed of.", "speed: The speed to set.")]
    public class SetWaypointPathSpeedAction : CATInstantAction
    {
        /// <summary>
        /// The target(s) to set the speed of.
        /// </summary>
        [Tooltip("The target(s) to clear the path of.")]
        public CATarget target;
        /// <summary>
        /// The speed to set.
        /// </summary>
        [Tooltip("The speed to set.")]
        public FloatValue speed = new FloatValue(5.0f);

        protected override void DoAction(CATContext context)
        {
            target.WithTargets(context, (obj) =>
            {
                WaypointPathAgent agent = obj.GetComponent<WaypointPathAgent>();
                if (agent == null)
                {
                    return;
                }
                // The agent reads walkSpeed only when it starts a new segment. A segment already
                // under way keeps its old duration, and the new speed applies from the next
                // waypoint on.
                agent.walkSpeed = speed.GetValue(context);
            });
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> problems = base.Validate();
            problems.AddRange(ValidateField("target"));
            problems.AddRange(ValidateField("speed"));

            if (target != null && target.type == CATargetType.None)
            {
                problems.Add(ValidationResult.Warning(this, "target", "Setting target to None will make this action do nothing."));
            }
            return problems;
        }
    }
}
