/*
 * Computes, on each read, a point on the line from origin to destination that stops short of the
 * destination by distance; the value cannot be set.
 */
using UnityEngine;


namespace EldeVia.CAT.Values
{
    [CATDescription("Generates a position between a start and end location that is some distance from the end.",
    "origin: the start location",
    "destination: the end location",
    "distance: the distance to stop before reaching the destination")]
    public class ApproachPositionValue : CATCustomValueComponent<Vector3>
    {
        [Tooltip("The start location")]
        public CATargetPosition origin;
        [Tooltip("The end location")]
        public CATargetPosition destination;
        [Tooltip("The distance to stop before reaching the destination")]
        public Values.FloatValue distance;

        /// <summary>
        /// Only each target's first position is used. Origin (0,0,0), destination (10,0,0) and
        /// distance 2 give (8,0,0); distance 12 gives (-2,0,0), beyond the origin. Coinciding
        /// points give a zero direction, so the destination is returned.
        /// </summary>
        public override Vector3 GetValue(CATContext context)
        {
            Vector3 start = origin.FirstPosition(context);
            Vector3 end = destination.FirstPosition(context);
            Vector3 direction = (end - start).normalized;
            float pad = distance.GetValue(context);
            return end - Vector3.Scale(direction, new Vector3(pad, pad, pad));
        }

        public override void SetValue(CATContext context, Vector3 val)
        {
            Debug.LogWarning("Can't set ApproachPositionValue.", gameObject);
        }
    }
}
