/*
 * Keeps the list of waypoints that Waypoint components register and unregister, and answers path
 * queries with an A*-style search over their neighbor links. FindPath first snaps both ends to
 * their closest registered waypoints. It then repeatedly expands the frontier entry with the
 * lowest travelled distance plus straight-line distance to the goal waypoint. It records the route
 * in each Waypoint's previous and distance properties. Because that search state lives on the
 * Waypoint objects, each call overwrites what the previous call left there.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EldeVia.AI
{
    public class PathingService : ServiceBehaviour, IPathingService
    {

        private List<Waypoint> waypoints = new List<Waypoint>();

        private class CostComparer : IComparer<float>
        {
            public int Compare(float a, float b)
            {
                // With no zero result, key lookups such as ContainsKey could never match, so the
                // search tests frontier membership by value instead.
                return a < b ? -1 : 1;
            }
        }

        public void RegisterWaypoint(Waypoint waypoint)
        {
            waypoints.Add(waypoint);
        }

        public void UnregisterWaypoint(Waypoint waypoint)
        {
            waypoints.Remove(waypoint);
        }

        public void Initialize(Conductor conductor)
        {
        }

        public Deferred Stop()
        {
            return null;
        }

        /// <summary>
        /// Returns a complete path from a start position to a specific destination by way of waypoints.
        /// </summary>
        /// <param name="start">Starting position</param>
        /// <param name="destination">Destination</param>
        public Stack<Vector3> FindPath(Vector3 start, Vector3 destination)
        {
            Stack<Vector3> thePath = new Stack<Vector3>();

            // Each lookup is a linear scan of the registry and yields null when it is empty.
            Waypoint startWaypoint = FindClosestWaypoint(start);
            Waypoint endWaypoint = FindClosestWaypoint(destination);

            if (startWaypoint == null || endWaypoint == null)
            {
                return null;
            }
            // When both positions snap to the same waypoint, no direct start-to-destination path
            // is produced; callers receive null.
            if (startWaypoint == endWaypoint)
            {
                return null;
            }

            // Keyed by estimated total cost; the comparer never reports equal keys, so candidates
            // with the same cost are all kept.
            SortedList<float, Waypoint> nextWaypoint = new SortedList<float, Waypoint>(new CostComparer());
            List<Waypoint> travelledWaypoints = new List<Waypoint>();

            // Cost 0 seeds the frontier. Clearing previous on the start waypoint is what ends the
            // backtrack below.
            nextWaypoint.Add(0, startWaypoint);
            startWaypoint.previous = null;
            startWaypoint.distance = 0;

            while (nextWaypoint.Count > 0)
            {
                // Keys sort ascending, so index 0 is the cheapest estimate.
                startWaypoint = nextWaypoint.Values[0];
                nextWaypoint.RemoveAt(0);

                float distance = startWaypoint.distance;

                travelledWaypoints.Add(startWaypoint);

                if (startWaypoint == endWaypoint)
                {
                    break;
                }

                Waypoint[] possibleWaypoints = startWaypoint.neighbors.ToArray();

                for (int i = 0; i < possibleWaypoints.Length; i++)
                {
                    Waypoint towaypoint = possibleWaypoints[i];

                    // A waypoint already queued keeps its first recorded distance and previous,
                    // even if this route to it is shorter.
                    if (travelledWaypoints.Contains(towaypoint) || nextWaypoint.ContainsValue(towaypoint))
                    {
                        continue;
                    }

                    towaypoint.previous = startWaypoint;
                    // Example: from a waypoint at (0,0,0) with distance 0 to a neighbor at
                    // (3,4,0), distance becomes 5. With the goal at (3,10,0), the heuristic is 6
                    // and the key is 11.
                    towaypoint.distance = distance + (towaypoint.transform.position - startWaypoint.transform.position).magnitude;
                    float heuristic = (towaypoint.transform.position - endWaypoint.transform.position).magnitude;

                    nextWaypoint.Add(towaypoint.distance + heuristic, towaypoint);
                }
            }

            // If the frontier ran dry without reaching the goal, startWaypoint is the last
            // expanded node, so an empty stack is returned.
            if (startWaypoint == endWaypoint)
            {
                // Pushes positions from the goal back along previous links. The first waypoint,
                // whose previous is null, is not pushed; the raw start is pushed last so it pops
                // first. Route W0→W1→W2 pops start, W1, W2, and the destination point itself is
                // not included.
                while (startWaypoint.previous != null)
                {
                    thePath.Push(startWaypoint.transform.position);
                    startWaypoint = startWaypoint.previous;
                }

                thePath.Push(start);
            }

            return thePath;
        }

        /// <summary>
        /// Returns the closest waypoint
        /// </summary>
        /// <param name="target">Target position</param>
        /// <returns>Closest waypoint</returns>
        public Waypoint FindClosestWaypoint(Vector3 target)
        {
            Waypoint closest = null;
            float lastDist = Mathf.Infinity;

            for (int i = 0; i < waypoints.Count; i++)
            {
                Waypoint curWP = waypoints[i];
                float curDist = (curWP.transform.position - target).magnitude;

                // Strict less-than means that on equal distances the earlier-registered waypoint
                // wins.
                if (curDist < lastDist)
                {
                    closest = curWP;
                    lastDist = curDist;
                }
            }

            if (closest != null)
            {
                return closest;
            }

            return null;
        }
    }
}
