using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace EldeVia.AI {
	/// <summary>
	/// FindPath returns a Stack, so callers read path points in last-in, first-out order.
	/// FindClosestWaypoint searches by position, using waypoints passed to RegisterWaypoint.
	/// </summary>
	public interface IPathingService : IService {
		/// <summary>
		/// Registers the waypoint.
		/// </summary>
		void RegisterWaypoint(Waypoint waypoint);

		/// <summary>
		/// Unregisters the waypoint.
		/// </summary>
		void UnregisterWaypoint(Waypoint waypoint);

		/// <summary>
		/// Finds the closest waypoint.
		/// </summary>
		/// <returns>The closest waypoint.</returns>
		/// <param name="target">Target.</param>
		Waypoint FindClosestWaypoint(Vector3 target);

		/// <summary>
		/// Finds the path.
		/// </summary>
		/// <returns>The path.</returns>
		/// <param name="start">Start.</param>
		/// <param name="destination">Destination.</param>
		Stack<Vector3> FindPath(Vector3 start, Vector3 destination);
	}
}
