/*
 * Moves its GameObject along a stack of points at walkSpeed units per second, interpolating
 * linearly between consecutive points each frame. Through its event-manager base it fires
 * StartedPathing on SetPath, NewWaypointTarget at each point and StoppedPathing on Stop. Reaching
 * the last point calls Stop on its own.
 */
using System.Collections.Generic;
using System.Linq;
using EldeVia.CAT;
using UnityEngine;

namespace EldeVia.AI
{
    public class WaypointPathAgent : CATEventManager
    {
        public float walkSpeed = 5.0f;
        private Stack<Vector3> currentPath;
        private Vector3 currentWaypointPosition;
        private float moveTimeTotal;
        private float moveTimeCurrent;
        public void SetPath(Stack<Vector3> newPath)
        {
            // Zeroed timers make the next Update pop the first point as the current position
            // without moving the agent.
            // A copy, since the agent pops its path while walking and one path may go to several agents.
            currentPath = newPath == null ? null : new Stack<Vector3>(newPath.Reverse());
            moveTimeTotal = 0;
            moveTimeCurrent = 0;
            FireEvent("StartedPathing", currentPath);
        }
        public void Stop()
        {
            FireEvent("StoppedPathing", currentPath);
            currentPath = null;
            moveTimeTotal = 0;
            moveTimeCurrent = 0;
        }

        private void Update()
        {
            // A null or emptied path leaves the agent idle.
            if(currentPath != null && currentPath.Count > 0)
            {
                if(moveTimeCurrent < moveTimeTotal)
                {
                    moveTimeCurrent += Time.deltaTime;
                    // Clamping keeps the lerp factor at most 1, so the last frame of a segment
                    // lands exactly on its target.
                    if(moveTimeCurrent > moveTimeTotal)
                    {
                        moveTimeCurrent = moveTimeTotal;
                    }
                    this.transform.position = Vector3.Lerp(currentWaypointPosition, currentPath.Peek(), moveTimeCurrent / moveTimeTotal);
                }
                else
                {
                    // The popped point becomes the new segment's origin; the lerp starts from it,
                    // not from where the agent stands.
                    currentWaypointPosition = currentPath.Pop();
                    FireEvent("NewWaypointTarget", currentWaypointPosition);
                    if(currentPath.Count == 0)
                    {
                        Stop();
                        return;
                    }
                    moveTimeCurrent = 0;
                    // Example: from (0,0,0) to (6,8,0) is 10 units; at walkSpeed 5 that takes 2
                    // seconds, and after 1 second the agent is at (3,4,0).
                    moveTimeTotal = (currentWaypointPosition - currentPath.Peek()).magnitude / walkSpeed;
                }
            }
        }
    }
}
