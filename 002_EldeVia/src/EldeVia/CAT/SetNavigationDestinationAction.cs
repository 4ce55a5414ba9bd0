/*
 * Points NavMeshAgents at a resolved destination, either once or, when continuous is set, again
 * every fifth of a second while the action runs. Run applies the first destination, then either
 * starts the refresh coroutine or stops at once.
 */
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
		"destination: The new destination position."
	})]
	public class SetNavigationDestinationAction : CATAction
	{
		public override bool IsContinuous
		{
			get
			{
				return this.continuous;
			}
		}

		public override bool IsInstant
		{
			get
			{
				return !this.continuous;
			}
		}

		public override Deferred Run(CATContext context)
		{
			if (this.IsRunning)
			{
				// A repeat Run while running passes through to the base class without setting
				// destinations again or starting a second loop.
				return base.Run(context);
			}
			Deferred result = base.Run(context);
			this.SetDestination(context);
			if (this.continuous)
			{
				base.StartCoroutine(this.UpdateLoop(context));
			}
			else
			{
				this.Stop();
			}
			return result;
		}

		private void SetDestination(CATContext context)
		{
			List<Vector3> positions = this.destination.GetPositions(context);
			if (positions.Count == 0)
			{
				return;
			}
			// All agents share the first resolved position. An empty result leaves their current
			// destinations untouched.
			Vector3 destinationVector = positions[0];
			this.target.WithTargets(context, delegate(GameObject obj)
			{
				NavMeshAgent component = obj.GetComponent<NavMeshAgent>();
				if (component == null)
				{
					return;
				}
				component.destination = destinationVector;
			});
		}

		private IEnumerator UpdateLoop(CATContext context)
		{
			while (base.IsRunning)
			{
				// The wait comes first, so the first refresh happens 0.2 s after Run.
				yield return new WaitForSeconds(0.2f);
				this.SetDestination(context);
			}
			yield break;
		}

		public override List<ValidationResult> Validate()
		{
			List<ValidationResult> list = base.Validate();
			list.AddRange(this.ValidateField("target"));
			list.AddRange(this.ValidateField("destination"));
			if (this.target.type == CATargetType.None)
			{
				list.Add(ValidationResult.Warning(this, "target", "No target is specified, nothing will happen."));
			}
			return list;
		}

		[Tooltip("The object(s) to set the destination of.")]
		public CATarget target;

		[Tooltip("The new destination position.")]
		public CATargetPosition destination;

		// This flag also sets IsContinuous and IsInstant.
		[Tooltip("If checked, the destination will be updated several times per second.")]
		public bool continuous;
	}
}
