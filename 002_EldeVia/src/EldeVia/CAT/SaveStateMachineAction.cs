/*
 * Saves the StateMachine on each targeted object, then stops the action once every save has
 * settled. Run starts through the base class and calls Save on each target's StateMachine,
 * skipping objects without one. It gathers the returned Deferreds into one list.
 */
using System;
using System.Collections.Generic;

using UnityEngine;


namespace EldeVia.CAT
{
	[CATegory("Action/Storage")]
	[CATDescription("Saves the targeted State Machine(s).",
		"target: The State Machine(s) to save."
	)]
	public class SaveStateMachineAction : CATAction
	{

		// The State Machine(s) to save
		[UnityEngine.Tooltip("The State Machine(s) to save.")]
		public CATarget target;

		public override Deferred Run(CATContext context)
		{
			if (IsRunning)
				return base.Run(context);

			List<Deferred> dfrds = new List<Deferred>();

			var runDfrd = base.Run(context);
			target.WithTargets(
				context,
				(GameObject obj) =>
				{
					var sm = obj.GetComponent<StateMachine>();
					if (sm == null)
						return;

					// Save the State Machine and store the deferred for use later
					dfrds.Add(sm.Save());
				});

			// Wait for all of our saves to complete
			Deferred.GatherResults(dfrds).AddBoth(
				(object result, object[] args) =>
				{
					// The list is joined with AddBoth, so a failed save still stops the action.
					// With no state machines, the list completes at once and Stop runs before Run
					// returns.
					Stop();
					return null;
				}
			);

			return runDfrd;
		}

		public override List<ValidationResult> Validate()
		{
			List<ValidationResult> failures = base.Validate();

			failures.AddRange(ValidateField("target"));

			if (target.type == CATargetType.None)
				failures.Add(ValidationResult.Warning(this, "target", "No target is specified, nothing will happen."));

			return failures;
		}

	}
}
