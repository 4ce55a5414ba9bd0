/*
 * Makes a scene object a node in the waypoint graph. It registers with the pathing service in
 * Start, unregisters in OnDestroy, and draws black editor lines to its neighbors. previous and
 * distance are scratch values written by PathingService.FindPath during a search.
 */
using System.Collections.Generic;
using EldeVia.CAT;
using UnityEngine;

namespace EldeVia.AI
{
    public class Waypoint : MonoBehaviour
    {
        public Waypoint previous { get; set; }
        public float distance { get; set; }

        /// <summary>
        /// Links are one-way: FindPath follows only this list, so two waypoints connect both ways
        /// only if each lists the other.
        /// </summary>
        public List<Waypoint> neighbors;

        private void OnDrawGizmos()
        {
            // A null list, or null entries inside it, are skipped when drawing.
            if (neighbors == null)
            {
                return;
            }
            Gizmos.color = new Color(0, 0, 0);
            foreach(Waypoint neighbor in neighbors)
            {
                if(neighbor != null)
                {
                    Gizmos.DrawLine(this.transform.position, neighbor.transform.position);
                }
            }
        }

        // Use this for initialization
        void Start()
        {
            // If no conductor or pathing service exists at Start, the waypoint is never registered
            // and FindClosestWaypoint will not consider it.
            Conductor conductor = Conductor.GetConductor();
            if(conductor == null)
            {
                Debug.LogError("A Conductor is required for Waypoint pathing.");
                return;
            }
            IPathingService pathing = conductor.GetLocalServiceByInterface<IPathingService>();
            if(pathing == null)
            {
                Debug.LogError("A PathingService is required for Waypoint pathing.");
                return;
            }
            pathing.RegisterWaypoint(this);
        }
        private void OnDestroy()
        {
            // Unlike Start, teardown returns silently when the conductor or service is already
            // gone.
            Conductor conductor = Conductor.GetConductor();
            if (conductor == null)
            {
                return;
            }
            IPathingService pathing = conductor.GetLocalServiceByInterface<IPathingService>();
            if (pathing == null)
            {
                return;
            }
            pathing.UnregisterWaypoint(this);
        }
    }
}
