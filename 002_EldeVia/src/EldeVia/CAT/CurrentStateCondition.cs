using System.Collections.Generic;
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.CAT
{
	/// <summary>
	/// Evaluates the target and checks to see if its current State matches the specified state name.
	/// </summary>
	[CATegory("Condition/State Machine")]
	[CATDescription("Checks the target(s) State Machine to see if it's current State matches the specified state name.",
		"target: The object(s) to check.",
		"stateName: The name of the State to check for.")]
	public class CurrentStateCondition : CATCondition
	{
		/// <summary>
		/// The object(s) to check.
		/// </summary>
		[Tooltip("The object(s) to check.")]
		public CATarget target;

		/// <summary>
		/// The name of the State to check for.
		/// </summary>
		[Tooltip("The name of the State to check for.")]
		public StringValue stateName;

		/// <summary>
		/// The actual check.
		/// </summary>
		protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
		{
			int oldCount = newTargets.Count;

			target.WithTargets(context, (GameObject obj) => 
			{
				// Objects without a StateMachine are skipped and can never pass.
				StateMachine machine = obj.GetComponent<StateMachine>();
				if (machine == null)
				{
					return;
				}

				// Names are compared as plain strings, so the match is exact and case-sensitive.
				if (machine.CurrentStateName == stateName.GetValue(context))
				{
					newTargets.Add(obj);
				}
			});

			// A target is added on every match and is not de-duplicated, so the result only shows
			// whether at least one target matched.
			if (newTargets.Count != oldCount)
			{
				return Deferred.Succeed(true);
			}
			return Deferred.Succeed(false);
		}

		/// <summary>
		/// Ensures that this condition is properly configured.
		/// </summary>
		public override List<ValidationResult> Validate()
		{
			List<ValidationResult> results = base.Validate();

			results.AddRange(ValidateField("target"));
			results.AddRange(ValidateField("stateName"));

			if (target.type == CATargetType.None)
			{
				results.Add(ValidationResult.Warning(this, "target", "No target is specified, nothing will happen."));
			}

			// Only the literal string is inspected, so a referenced stateName with an empty
			// literal value still gets this warning.
			if (string.IsNullOrEmpty(stateName.value))
			{
				results.Add(ValidationResult.Warning(this, "stateName", "No stateName is specified, nothing will happen."));
			}

			return results;
        }
	}
}
