using System.Collections.Generic;
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.CAT
{
	/// <summary>
	/// Evaluates if there is another collider in a given radius.
	/// collideTarget can be set to only return TRUE if a specific target is within the radius. Set to None to disable.
	/// </summary>
	[CATegory("Condition/Spatial")]
	[CATDescription("Checks all targets for any other objects in a given radius.",
		"target: The objects to check the area of.",
		"radius: How far from the target should be searched.",
		"collideTarget: Will only be true if a specific target is within the radius.",
        "layerMask: The layer to ignore when checking the radius.")]
	public class ProximityCondition : CATCondition
	{
		/// <summary>
		/// The object(s) to check the area of.
		/// </summary>
		[Tooltip("The object(s) to check the area of.")]
		public CATargetPosition target;

		/// <summary>
		/// How far from the target should be searched.
		/// </summary>
		[Tooltip("How far from the target should be searched.")]
		public FloatValue radius;

		/// <summary>
		/// Will only be true if a specific target is within the radius. Set to None to disable.
		/// </summary>
		[Tooltip("Will only be true if a specific target is within the radius. Set to None to disable.")]
		public CATarget collideTarget;

		/// <summary>
		/// The layer to ignore when checking the radius.
		/// </summary>
		[Tooltip("The layer to ignore when checking the radius.")]
		public LayerMaskValue layerMask = new LayerMaskValue(-1);

		/// <summary>
		/// The actual check.
		/// </summary>
		protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
		{
			// Passing depends on how many colliders were added. Colliders found from several
			// positions are added once per position, so the list can contain duplicates.
			int previousCount = newTargets.Count;

			target.WithTargetsAndPositions(context, (GameObject obj, Vector3 pos) =>
			{
				// The mask selects the layers that are included in the overlap test. The default
				// of -1 includes every layer.
				Collider[] col = Physics.OverlapSphere(pos, radius.GetValue(context), layerMask.GetValue(context).value);

				foreach (Collider c in col)
				{
					// Treating None as "no filter" means every other overlapping collider is
					// added; the target's own collider is skipped.
					if (collideTarget.type == CATargetType.None)
					{
						if (c.gameObject != obj) newTargets.Add(c.gameObject);
					}
					else
					{
						// The filter targets are resolved again for every collider, once per
						// overlap.
						collideTarget.WithTargets(context, (GameObject cObj) =>
						{
							if (cObj == c.gameObject)
							{
								newTargets.Add(c.gameObject);
							}
						});
					}
				}
			});

			if (previousCount < newTargets.Count)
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
			results.AddRange(ValidateField("radius"));
			results.AddRange(ValidateField("collideTarget"));
			results.AddRange(ValidateField("layerMask"));

			// Referenced radii are resolved at runtime, so only a literal radius is checked here.
			if (!radius.IsReference && radius.value <= 0)
			{
				results.Add(ValidationResult.Warning(this, "radius", "Radius should not be less than or equal to 0."));
			}

			if (target.type == CATargetType.None)
			{
				results.Add(ValidationResult.Warning(this, "target", "No target is specified, nothing will happen."));
			}

			return results;
		}
	}
}
