/*
 * Computes NavMesh paths from each start position to each end position and writes their corner
 * points into the list held by storeIn. DoAction places the end positions inside the start
 * positions, so it tries each start and end pair in turn. Every pair shares one NavMeshPath
 * object, which each CalculatePath call refills. A pair with no path adds nothing, so if no pair
 * succeeds the stored list keeps its old contents, even with clear set.
 */
using EldeVia.CAT.Values;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

namespace EldeVia.CAT
{
    [CATegory("Action/Movement")]
    [CATDescription("Calculates a path along the NavMesh and stores it in a Vector3 List Value.", "start: Start position for the path.", "end: End position for the path.", "areaMask: Defines which NavMesh areas are allowed. Defaults to all.", "storeIn: Vector3 List Value to store the resulting path in.", "clear: Clear the list first.")]
    public class CalculateNavMeshPathAction : CATInstantAction
    {
        #region Variables
        [Tooltip("Start position for the ray.")]
        public CATargetPosition start;
        [Tooltip("End position for the ray.")]
        public CATargetPosition end;
        [Tooltip("Defines which NavMesh areas are allowed. Defaults to all.")]
        public IntegerValue areaMask = new IntegerValue( NavMesh.AllAreas );
        [Tooltip("Vector3 List Value to store the resulting path in.")]
        public ValueReference storeIn;
        [Tooltip("Clear the list first.")]
        public BoolValue clear = new BoolValue(true);
        #endregion

        #region Functionality
        /// <summary>
        /// Runs once per invocation. The mask and clear values are read before the loops, so every
        /// pair uses the same values.
        /// </summary>
        protected override void DoAction(CATContext context)
        {
            int mask = areaMask.GetValue(context);

            NavMeshPath path = new NavMeshPath();

            // clr is a local copy, so setting it to false after the first success leaves the clear
            // field itself unchanged.
            bool clr = clear.GetValue(context);

            start.WithPositions(context, delegate(Vector3 svect) {
                end.WithPositions(context, delegate(Vector3 evect) {
                    if (NavMesh.CalculatePath(svect, evect, mask, path))
                    {
                        List<Vector3> list;
                        // With clear set, the first successful pair replaces the stored list and
                        // later pairs append to it.
                        if (clr)
                        {
                            list = new List<Vector3>();
                            storeIn.SetValue(context, list);
                            clr = false;
                        }
                        else
                        {
                            list = storeIn.GetValue<List<Vector3>>(context);
                        }

                        // corners holds the path's turning points from start to end. With two
                        // successful pairs of 3 corners each, the list ends with 6 entries, and
                        // the first path's last point is followed directly by the second path's
                        // first point.
                        list.AddRange(path.corners);
                    }
                });
            });
        }
        #endregion

        #region Validation
        /// <summary>
        /// Adds field checks for all five serialized fields to the base results.
        /// </summary>
        public override List<ValidationResult> Validate()
        {
            var toReturn = base.Validate();

            toReturn.AddRange(ValidateField("start"));
            toReturn.AddRange(ValidateField("end"));
            toReturn.AddRange(ValidateField("areaMask"));
            toReturn.AddRange(ValidateField("storeIn"));
            toReturn.AddRange(ValidateField("clear"));

            return toReturn;
        }
        #endregion
    }
}
