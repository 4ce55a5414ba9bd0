using System.Collections.Generic;
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.CAT
{
	/// <summary>
	/// Checks if the target contains a State with a specified name.
	/// </summary>
	[CATegory("Condition/State Machine")]
	[CATDescription("Checks to see if the target(s) contain a State with a specified name.",
		"target: The object(s) to check for the State.",
		"stateName: The name of the State to check for.",
		"evaluationRequirement: Parameters for if the evaluation passes or fails.")]
	public class HasStateCondition : CATCondition
	{
		/// <summary>
		/// The object(s) to check for the State.
		/// </summary>
		[Tooltip("The object(s) to check for the State.")]
		public CATarget target;

		/// <summary>
		/// The name of the State to check for.
		/// </summary>
		[Tooltip("The name of the State to check for.")]
		public StringValue stateName;

		/// <summary>
		/// Parameters for if the evaluation passes or fails.
		/// </summary>
		[Tooltip("Parameters for if the evaluation passes or fails.")]
		public EvaluationRequirement evaluationRequirement = EvaluationRequirement.Any;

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

			if (string.IsNullOrEmpty(stateName.value))
			{
				results.Add(ValidationResult.Warning(this, "stateName", "No stateName is specified, nothing will happen."));
			}

			return results;
		}

		/// <summary>
		/// The actual check.
		/// </summary>
		protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
		{
			// Targets with no State anywhere in their hierarchy add nothing to either count.
			List<GameObject> targets = target.GetTargets(context);

			int found = 0;
			int success = 0;
			foreach (GameObject obj in targets)
			{
				// Inactive children are included, so states on disabled objects still count.
				State[] states = obj.GetComponentsInChildren<State>(true);
				if (states == null || states.Length == 0)
				{
					continue;
				}

				// found counts every State found, not just the matching ones, so All needs every
				// State on every target to share the name.
				found += states.Length;

				foreach (State state in states)
				{
					if (state.name == stateName.GetValue(context))
					{
						success++;
					}
				}
			}

			// These checks use counts of states rather than targets. Several matching states on a
			// single target can therefore fail One, and zero states found passes All, because 0 ==
			// 0.
			switch (evaluationRequirement)
			{
				case EvaluationRequirement.All:
					return Deferred.Succeed(found == success);
				case EvaluationRequirement.Any:
					return Deferred.Succeed(success > 0);
				case EvaluationRequirement.None:
					return Deferred.Succeed(success == 0);
				case EvaluationRequirement.One:
					return Deferred.Succeed(success == 1);
			}

			return Deferred.Succeed(false);
		}
	}
}
