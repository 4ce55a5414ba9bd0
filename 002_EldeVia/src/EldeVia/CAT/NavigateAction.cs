/*
 * Sends NavMeshAgents to a resolved destination and keeps running until every agent has stopped
 * moving. Meanwhile it mirrors movement speed into an optional animator parameter. DoAction sets
 * destinations through SetAgentDestination, collects the animators that have the named parameter,
 * then polls agent speed every tenth of a second and updates those animators. When the agents
 * stop, or Stop halts them in place, the parameter is reset to its idle value.
 */
using EldeVia.CAT.Values;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using ValidationResult = EldeVia.CAT.ValidationResult;

namespace EldeVia.CAT
{
	[CATegory("Action/Movement"), CATDescription("Sets the destination of the targeted NavMeshAgent(s).", new string[]
	{
		"target: The object(s) to set the destination of.",
		"destination: The new destination position.",
		"animationTarget: The target for animations.",
		"walkParameterName: The name of the parameter to set when walking."
	})]
	public class NavigateAction : CATYieldAction
	{
		[Tooltip("The object(s) to set the destination of.")]
		public CATarget target;

		[Tooltip("The new destination position.")]
		public CATargetPosition destination;

		[Header("Animation"), Tooltip("The target for animations.")]
		public CATarget animationTarget = new CATarget(CATargetType.None, null);

		[Tooltip("The name of the parameter to set when walking.")]
		public StringValue walkParameterName;

		// Agents that received a destination in this run; Stop uses this list to halt them.
		private List<NavMeshAgent> agents;

		// Stays null when no animation target has an Animator. It becomes an empty list when
		// Animators exist but none has the parameter, or when the name is empty.
		private List<Animator> animators;

		protected override IEnumerator DoAction(CATContext context)
		{
			bool keepGoing = true;
			this.agents = this.SetAgentDestination(context);
			// No agents means there was either no destination or no target with a NavMeshAgent, so
			// the action ends at once.
			if (this.agents.Count == 0)
			{
				yield break;
			}
			string pname = this.walkParameterName.GetValue(context);
			this.animators = null;
			this.animationTarget.WithTargets(context, delegate(GameObject obj)
			{
				Animator component = obj.GetComponent<Animator>();
				if (component == null)
				{
					return;
				}
				if (this.animators == null)
				{
					this.animators = new List<Animator>();
				}
				if (string.IsNullOrEmpty(pname))
				{
					return;
				}
				for (int i = 0; i < component.parameterCount; i++)
				{
					AnimatorControllerParameter parameter = component.GetParameter(i);
					if (parameter.name == pname)
					{
						this.animators.Add(component);
						break;
					}
				}
			});
			while (keepGoing && base.IsRunning)
			{
				// Speed is sampled after each wait, so the loop ends the first time every agent
				// reports zero velocity.
				yield return new WaitForSeconds(0.1f);
				if (!base.IsRunning)
				{
					break;
				}
				keepGoing = false;
				// Ends as the speed of the first moving agent found, or 0 when none moves. That
				// one value drives all animators.
				float vel = 0f;
				for (int i = 0; i < this.agents.Count; i++)
				{
					vel = this.agents[i].velocity.magnitude;
					if (vel > 0f)
					{
						keepGoing = true;
						break;
					}
				}
				if (this.animators != null)
				{
					for (int i = 0; i < this.animators.Count; i++)
					{
						Animator animator = this.animators[i];
						for (int j = 0; j < animator.parameterCount; j++)
						{
							AnimatorControllerParameter parameter = animator.GetParameter(j);
							if (parameter.name == pname)
							{
								// Bool parameters get moving or not, Float gets the speed, and Int
								// gets the speed rounded by Math.Round, whose midpoint rounding
								// goes to even (2.5 becomes 2). Other parameter types are left
								// alone.
								switch (parameter.type)
								{
								case AnimatorControllerParameterType.Bool:
									animator.SetBool(parameter.name, vel > 0f);
									break;
								case AnimatorControllerParameterType.Float:
									animator.SetFloat(parameter.name, vel);
									break;
								case AnimatorControllerParameterType.Int:
									animator.SetInteger(parameter.name, (int)Math.Round(vel));
									break;
								}
								break;
							}
						}
					}
				}
			}
			// Resets the parameter to its idle value once movement has ended or the action was
			// stopped.
			if (this.animators != null)
			{
				for (int i = 0; i < this.animators.Count; i++)
				{
					Animator animator = this.animators[i];
					for (int j = 0; j < animator.parameterCount; j++)
					{
						AnimatorControllerParameter parameter = animator.GetParameter(j);
						if (parameter.name == pname)
						{
							switch (parameter.type)
							{
							case AnimatorControllerParameterType.Bool:
								animator.SetBool(parameter.name, false);
								break;
							case AnimatorControllerParameterType.Float:
								animator.SetFloat(parameter.name, 0f);
								break;
							case AnimatorControllerParameterType.Int:
								animator.SetInteger(parameter.name, 0);
								break;
							}
							break;
						}
					}
				}
			}
			yield break;
		}

		private List<NavMeshAgent> SetAgentDestination(CATContext context)
		{
			List<NavMeshAgent> agents = new List<NavMeshAgent>();
			List<Vector3> pos = this.destination.GetPositions(context);
			if (pos.Count == 0)
			{
				return agents;
			}
			this.target.WithTargets(context, delegate(GameObject obj)
			{
				NavMeshAgent component = obj.GetComponent<NavMeshAgent>();
				if (component == null)
				{
					return;
				}
				agents.Add(component);
				// Every agent shares the first resolved position.
				component.destination = pos[0];
			});
			return agents;
		}

		public override bool Stop()
		{
			if (!base.IsRunning)
			{
				return false;
			}
			for (int i = 0; i < this.agents.Count; i++)
			{
				// Setting each destination to the agent's own position halts it where it stands.
				this.agents[i].destination = this.agents[i].transform.position;
			}
			this.agents = null;
			return base.Stop();
		}

		public override List<ValidationResult> Validate()
		{
			List<ValidationResult> list = base.Validate();
			list.AddRange(this.ValidateField("target"));
			list.AddRange(this.ValidateField("destination"));
			list.AddRange(this.ValidateField("animationTarget"));
			list.AddRange(this.ValidateField("walkParameterName"));
			return list;
		}
	}
}
