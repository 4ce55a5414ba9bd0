using System.Collections.Generic;
using EldeVia.CAT.Values;
using UnityEngine;
using UnityEngine.AI;

namespace EldeVia.CAT
{
	/// <summary>
	/// Casts a ray along the NavMesh, succeeds if the ray hits it's destination without anything in between.
	/// </summary>
	[CATegory("Condition/Spatial")]
	[CATDescription("Casts a ray along the NavMesh and succeeds if there is an unobstructed path between the start and end.", 
		"start: Start position for the ray.", 
		"end: End position for the ray.", 
		"areaMask: Defines which NavMesh areas are allowed. Defaults to all.",
        "evaluationRequirement: if multiple rays are cast, how many must pass the test.")]
	public class NavMeshRayCastCondition : CATCondition
	{
        /// <summary>
        /// Start position for the ray.
        /// </summary>
		[Tooltip("Start position for the ray.")]
		public CATargetPosition start;

        /// <summary>
        /// End position for the ray.
        /// </summary>
        [Tooltip("End position for the ray.")]
		public CATargetPosition end;

        /// <summary>
        /// Defines which areas are allowed. Defaults to all.
        /// </summary>
		[Tooltip("Defines which NavMesh areas are allowed. Defaults to all.")]
		public IntegerValue areaMask = new IntegerValue(-1);

        /// <summary>
        /// Only necessary when casting multiple rays, and reference categories are being used to define the start/end points of the rays.
        /// </summary>
        [Tooltip("If multiple rays are cast, how many must pass the test.")]
        public EvaluationRequirement evaluationRequirement;

        /// <summary>
        /// The actual check!
        /// </summary>
		protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
		{
			// Each start/end pairing is one ray; total counts them all so evaluationRequirement
			// can weigh how many were clear.
			int total = 0;
			int success = 0;

			int mask = areaMask.GetValue(context);

			// The hit details are never read; only the boolean result of each ray is used.
			NavMeshHit hit = new NavMeshHit();
			start.WithPositions(context, (Vector3 svect) =>
			{
				end.WithPositions(context, (Vector3 evect) =>
				{
					total++;

					// NavMesh.Raycast returns true when it is blocked before reaching the end, so
					// success counts the rays that return false.
					if (!NavMesh.Raycast(svect, evect, out hit, mask))
					{
						success++;
					}
				});
			});

			return Deferred.Succeed(EvaluationUtilities.Evaluate(evaluationRequirement, success, total));
		}

		#region VALIDATION

        /// <summary>
        /// Ensures that this condition is properly configured.
        /// </summary>
		public override List<ValidationResult> Validate()
		{
			List<ValidationResult> results = base.Validate();

			results.AddRange(ValidateField("start"));
			results.AddRange(ValidateField("end"));
			results.AddRange(ValidateField("areaMask"));

			return results;
		}

		#endregion VALIDATION
	}
}
