/*
 * Looks up the pathing service through the conductor and computes a waypoint path for every
 * pairing of the start and end positions. The points go into the Vector3 list held by storeIn.
 * Each pair's path is appended after whatever the list already holds, in the order the returned
 * stack pops. If the conductor or the service is missing, the action logs an error and returns
 * without touching the list. Validate checks all four fields.
 */
using System.Collections.Generic;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.AI
{
    [CATegory("Action/AI"),
        CATDescription("Calculates a path through waypoints and stores it in a Vector3 List Value.", "start: Start position for the path.", "end: End position for the path.", "clear: Clear the list first.")]
    public class CalculateWaypointPathAction : CATInstantAction
    {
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

        /// <summary>
        /// Vector3 List Value to store the resulting path in.
        /// </summary>
        [Tooltip("Vector3 List Value to store the resulting path in.")]
        public ValueReference storeIn;

        /// <summary>
        /// Clear the list first.
        /// </summary>
        [Tooltip("Clear the list first.")]
        public BoolValue clear = new BoolValue(true);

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
            // Read once outside the loops; with several positions and clear on, the first pair
            // replaces the list and later pairs append to it.
            bool clr = clear.GetValue(context);
            start.WithPositions(context, (svect) =>
            {
                end.WithPositions(context, (evect) =>
                {
                    // FindPath returns null when no waypoints are registered or both ends share
                    // the same nearest waypoint. It returns an empty stack when the end is
                    // unreachable. In all three cases the loop below adds nothing, but with clear
                    // on the list is still replaced by an empty one.
                    Stack<Vector3> path = svc.FindPath(svect, evect);
                    List<Vector3> results;
                    if (clr)
                    {
                        results = new List<Vector3>();
                        storeIn.SetValue(context, results);
                        clr = false;
                    }
                    else
                    {
                        // Without clear, the existing list is read back from storeIn and extended
                        // in place rather than replaced.
                        results = storeIn.GetValue<List<Vector3>>(context);
                    }
                    // Inserting at a rising index after the current end is the same as appending
                    // in pop order. For example, [a, b] plus a stack popping s, w1, w2 gives [a,
                    // b, s, w1, w2], so the start position comes first after the old contents.
                    int insertPoint = results.Count;
                    while (path != null && path.Count > 0)
                    {
                        results.Insert(insertPoint++, path.Pop());
                    }
                });
            });
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> problems = base.Validate();
            problems.AddRange(ValidateField("start"));
            problems.AddRange(ValidateField("end"));
            problems.AddRange(ValidateField("storeIn"));
            problems.AddRange(ValidateField("clear"));
            return problems;
        }
    }
}
