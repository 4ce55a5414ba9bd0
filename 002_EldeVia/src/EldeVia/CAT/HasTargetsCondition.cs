using System.Collections.Generic;
using UnityEngine;

namespace EldeVia.CAT
{
    /// <summary>
	/// Checks for the current targets within the Context object.
	/// </summary>
    [CATegory("Condition/Target Management")]
	[CATDescription("Checks to see if there are any targets.", "target: The object(s) to check the targets of.")]
	public class HasTargetsCondition : CATCondition
    {
		/// <summary>
		/// The object(s) to check the targets of.
		/// </summary>
		[Tooltip("The object(s) to check the targets of.")]
		public CATarget target = new CATarget(CATargetType.Targeted, null);

		/// <summary>
		/// The actual check.
		/// </summary>
		protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
		{
			// The default target type is Targeted, so with no configuration this checks the
			// context's current targets.
			List<GameObject> targets = target.GetTargets(context);

			if (targets.Count > 0)
			{
				// Every target is forwarded to the following steps without any de-duplication.
				newTargets.AddRange(targets);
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

			return results;
		}
	}
}
