/*
 * Long-running action that computes one path on Run and assigns it to every target's agent, adding
 * agents where needed. It listens to each agent's StartedPathing and StoppedPathing, and drops an
 * agent when either event arrives. Once no agents remain it stops itself. Stop unsubscribes
 * whatever is left and nulls both lists, so they exist only while the action runs.
 */
using System.Collections;
using System.Collections.Generic;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.AI
{
    [CATegory("Action/AI"),
        CATDescription("Makes target agent(s) walk along a path between start and end.", "target: The target agent(s) to path.", "start: Start position for the path.", "end: End position for the path.")]
    public class WaypointPathToAction : CATAction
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

        /// <summary>
        /// Two subscriptions per agent while it is being tracked.
        /// </summary>
        private List<EventSubscription> subscriptions;
        private List<WaypointPathAgent> agents;

        public override Deferred Run(CATContext context)
        {
            // A second Run while running defers to the base without computing a new path.
            if(IsRunning)
            {
                return base.Run(context);
            }
            Deferred returnMe = base.Run(context);
            subscriptions = new List<EventSubscription>();
            agents = new List<WaypointPathAgent>();
            Conductor conductor = Conductor.GetConductor();
            if(conductor == null)
            {
                Debug.LogError("A Conductor and Pathing Service is required for CalculateWaypointPathAction.", gameObject);
                return returnMe;
            }
            IPathingService svc = conductor.GetLocalServiceByInterface<IPathingService>();
            if(svc == null)
            {
                Debug.LogError("The Pathing Service is required for CalculateWaypointPathAction.", gameObject);
                return returnMe;
            }
            Vector3 s = start.FirstPosition(context);
            Vector3 e = end.FirstPosition(context);
            Stack<Vector3> path = svc.FindPath(s, e);
            // A null path (no waypoints, or both ends at one waypoint) or an empty one (goal
            // unreachable) ends the action at once.
            if(path == null || path.Count == 0)
            {
                Stop();
                return returnMe;
            }
            target.WithTargets(context, (obj) =>
            {
                WaypointPathAgent agent = obj.GetOrAddComponent<WaypointPathAgent>();
                agents.Add(agent);
                // SetPath fires StartedPathing before the subscriptions below exist, so this
                // assignment is not seen. A later StartedPathing means something else gave the
                // agent a new path, and this action stops tracking it.
                agent.SetPath(path);
                subscriptions.Add(agent.Subscribe("StartedPathing", StoppedAgent, false));
                subscriptions.Add(agent.Subscribe("StoppedPathing", StoppedAgent, false));
            });
            return returnMe;
        }

        private void StoppedAgent(CATEvent evt)
        {
            // Events carry the agent's GameObject as source, so the agent is looked up from it.
            WaypointPathAgent stopped = evt.source.GetComponent<WaypointPathAgent>();
            agents.Remove(stopped);
            // Walks backwards so RemoveAt does not skip entries; both of this agent's
            // subscriptions are removed.
            for(int i = subscriptions.Count - 1; i >= 0; i--)
            {
                if(subscriptions[i].manager == stopped)
                {
                    subscriptions[i].Unsubscribe();
                    subscriptions.RemoveAt(i);
                }
            }
            if(agents.Count == 0)
            {
                Stop();
            }
        }

        public override bool Stop()
        {
            if(!IsRunning)
            {
                return false;
            }
            // Remaining subscriptions belong to agents still walking; they are released before the
            // lists are dropped.
            for(int i = 0; i < subscriptions.Count; i++)
            {
                subscriptions[i].Unsubscribe();
            }
            subscriptions = null;
            agents = null;
            return base.Stop();
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> problems = base.Validate();
            problems.AddRange(ValidateField("target"));
            problems.AddRange(ValidateField("start"));
            problems.AddRange(ValidateField("end"));

            if (target != null && target.type == CATargetType.None)
            {
                problems.Add(ValidationResult.Warning(this, "target", "Setting target to None will make this action do nothing."));
            }
            return problems;
        }
    }
}
