/*
 * Gives every NavMeshAgent on the targeted objects a new speed and, with revertOnStop, puts the
 * earlier speeds back when stopped. Objects without an agent are skipped.
 */
using System.Collections.Generic;
using EldeVia.CAT.Values;
using UnityEngine;
using UnityEngine.AI;

namespace EldeVia.CAT
{
	[CATegory("Action/Movement")]
	[CATDescription(
		"Sets the speed of the targeted NavMeshAgent(s).",
		"target: The object(s) to set the speed of.",
		"speed: The new speed.",
		"revertOnStop: Whether to revert this action when it stops.")]
	public class SetNavigationSpeedAction : CATAction
	{
		[Tooltip("The object(s) to set the speed of.")]
		public CATarget target;

		[Tooltip("The new speed.")]
		public FloatValue speed = new FloatValue(3.5f);
		[Tooltip("Whether to revert this action when it stops.")]
		public bool revertOnStop;

		/// <summary>
		/// Parallel lists in which originalSpeed[i] is the speed agents[i] had before this run.
		/// They exist only while a reverting run is active, and Stop sets them to null.
		/// </summary>
		List<NavMeshAgent> agents;
		List<float> originalSpeed;

		public override bool IsContinuous { get { return revertOnStop; } }
		public override bool IsInstant { get { return !revertOnStop; } }

		public override Deferred Run(CATContext context)
		{
			if (IsRunning) return base.Run(context);
			Deferred currentRun = base.Run(context);

			// The speed is read once, so every agent in this run gets the same value.
			float speedVal = speed.GetValue(context);

			if (revertOnStop)
			{
				agents = new List<NavMeshAgent>();
				originalSpeed = new List<float>();
			}

			target.WithTargets(context,
				obj =>
				{
					var agent = obj.GetComponent<NavMeshAgent>();
					if (agent == null) return;
					if (revertOnStop)
					{
						agents.Add(agent);
						originalSpeed.Add(agent.speed);
					}
					agent.speed = speedVal;
				});

			if (!revertOnStop) Stop();

			return currentRun;
		}

		public override bool Stop()
		{
			if (!IsRunning) return false;

			if (revertOnStop)
			{
				// Speeds are restored by index, so agents and originalSpeed must keep the same
				// length and order.
				for (int i = 0; i < agents.Count; i++)
				{
					agents[i].speed = originalSpeed[i];
				}

				agents = null;
				originalSpeed = null;
			}

			return base.Stop();
		}

		public override List<ValidationResult> Validate()
		{
			var list = base.Validate();

			list.AddRange(ValidateField("target"));
			list.AddRange(ValidateField("speed"));

			if (target.type == CATargetType.None)
			{
				list.Add(ValidationResult.Warning(this, "target", "No target is specified, nothing will happen."));
			}

			return list;
		}
	}
}
