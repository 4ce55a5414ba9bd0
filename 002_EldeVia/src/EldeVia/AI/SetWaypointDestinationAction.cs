/*
 * Computes one path through the pathing service from the first start position to the first end
 * position. It hands that path to each resolved target, adding a WaypointPathAgent where one is
 * missing. DoAction returns as soon as the path is handed out. Validate checks the three fields
 * and warns when the target type is None.
 */
using System.Collections.Generic;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.AI
{
    [CATegory("Action/AI"),
        CATDescription("Calculates a path and then sets target agent(s) on that path.","target: The target agent(s) to path.", "start: Start position for the path.", "end: End position for the path.")]
    public class SetWaypointDestinationAction : CATInstantAction
    {
        /// <summary>
        /// The target agent(s) to path.
        /// </summary>
        [Tooltip("The target agent(s) to path.")]
        public CATarget target;

        /// <summary>
        /// Start position for the path.
        /// </summary>
        [Tooltip("Start position for the path.")]
        public CATargetPosition start;

        /// <summary>
        /// End position for the path.
        /// </summary>
        [Tooltip("End position for the path.")]
        public CATargetPosition end;

        protected override void DoAction(CATContext context)
        {
            Conductor conductor = Conductor.GetConductor();
            if (conductor == null)
            {
                Debug.LogError("A Conductor and Pathing Service is required for CalculateWaypointPathAction.", gameObject);
                return;
            }
            IPathingService svc = conductor.GetLocalServiceByInterface<IPathingService>();
            if (svc == null)
            {
                Debug.LogError("The Pathing Service is required for CalculateWaypointPathAction.", gameObject);
                return;
            }
            // Only the first position of each side is used, whereas CalculateWaypointPathAction
            // pairs every start with every end.
            Vector3 s = start.FirstPosition(context);
            Vector3 e = end.FirstPosition(context);
            // The path is computed once before targets are resolved. It may be null or empty and
            // is still passed on; SetPath with null clears the agent's path yet still fires
            // StartedPathing.
            Stack<Vector3> path = svc.FindPath(s, e);
            target.WithTargets(context, (obj) =>
            {
                // Unlike the clear and speed actions, a target without an agent gets one added
                // here.
                WaypointPathAgent agent = obj.GetOrAddComponent<WaypointPathAgent>();
                // Every agent is handed the same path; SetPath gives each its own copy.
                agent.SetPath(path);
            });
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> problems = base.Validate();
            problems.AddRange(ValidateField("target"));
            problems.AddRange(ValidateField("start"));
            problems.AddRange(ValidateField("end"));

            if(target != null && target.type == CATargetType.None)
            {
                problems.Add(ValidationResult.Warning(this, "target", "Setting target to None will make this action do nothing."));
            }
            return problems;
        }
    }
}
