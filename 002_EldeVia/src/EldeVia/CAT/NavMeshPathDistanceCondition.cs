using System.Collections.Generic;
using EldeVia.CAT.Values;
using UnityEngine;
using UnityEngine.AI;

namespace EldeVia.CAT
{
	/// <summary>
	/// Calculates a path along the NavMesh, and evaluates the total length of the path.
	/// </summary>
	[CATegory("Condition/Spatial")]
	[CATDescription("Calculates a path along the NavMesh and compares the total distance of the path to the passed in value.",
		"start: Start position for the path.",
		"end: End position for the path.",
		"areaMask: Defines which NavMesh areas are allowed. Defaults to all.",
		"comparisonType: What comparison to use.",
        "useDistanceBetweenPoints: If enabled, the direct distance between the start and end points will be added to compareTo when checking the path distance.",
		"compareTo: The number to compare the path distance to.",
        "range: If comparisonType is range, this field is used as the range.",
        "evaluationRequirement: if multiple rays are cast, how many must pass the test.")]
	public class NavMeshPathDistanceCondition : CATCondition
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
        /// Defines which NavMesh areas are allowed. Defaults to all.
        /// </summary>
		[Tooltip("Defines which NavMesh areas are allowed. Defaults to all.")]
        public IntegerValue areaMask = new IntegerValue(-1);

        /// <summary>
        /// What comparison to use.
        /// </summary>
		[Tooltip("What comparison to use.")]
        public ComparisonType comparisonType;

        /// <summary>
        /// Adds the linear distance between the start and end points to the comparitor value.
        /// </summary>
		[Tooltip("If enabled, the direct distance between the start and end points will be added to compareTo when checking the path distance.")]
		public BoolValue useDistanceBetweenPoints;

        /// <summary>
        /// The number to compare the path distance to.
        /// </summary>
		[Tooltip("The number to compare the path distance to.")]
        public FloatValue compareTo;

        /// <summary>
        /// Used if comparisonType is range.
        /// </summary>
		[Tooltip("If comparisonType is range, this field is used as the range.")]
		public FloatValue range;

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
			// Every start/end pairing counts toward total, including pairs where no path is found,
			// so an unreachable pair counts as a failure rather than being skipped.
			int total = 0;
			int success = 0;

			int mask = areaMask.GetValue(context);

			// One NavMeshPath is reused for every pair; CalculatePath overwrites its corners each
			// call, so the corners must be read before the next pair runs.
			NavMeshPath path = new NavMeshPath();
			float comp = compareTo.GetValue(context);
			float rng = range.GetValue(context);
			bool useDist = useDistanceBetweenPoints.GetValue(context);

			start.WithPositions(context, (Vector3 svect) =>
			{
				end.WithPositions(context, (Vector3 evect) =>
				{
					total++;
					
					// A false return leaves the pair counted in total but not in success.
					if (NavMesh.CalculatePath(svect, evect, mask, path) && path.status == NavMeshPathStatus.PathComplete)
					{
						// The path length is the sum of straight segments between consecutive
						// corners. For corners (0,0,0), (3,0,0) and (3,4,0) this is 3 + 4 = 7.
						// With fewer than two corners the loop never runs and the length stays 0.
						float pathTotal = 0f;

						for (int i = 1; i < path.corners.Length; i++)
						{
							pathTotal += (path.corners[i] - path.corners[i - 1]).magnitude;
						}

						// The threshold is copied per pair so the straight-line distance of one
						// pair is never carried into the next. Example: compareTo 2 with points 5
						// apart gives a threshold of 7.
						float compareTot = comp;
						if (useDist)
						{
							compareTot += (svect - evect).magnitude;
						}

						if (ComparisonUtilities.Compare(comparisonType, pathTotal, compareTot, rng))
						{
							success++;
						}
					}
				});
			});

			// total can be 0 when either side yields no positions; the result then depends only on
			// how Evaluate handles zero counts.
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
			results.AddRange(ValidateField("comparisonType"));
			results.AddRange(ValidateField("useDistanceBetweenPoints"));
			results.AddRange(ValidateField("compareTo"));
            results.AddRange(ValidateField("range"));

			return results;
		}

		#endregion VALIDATION
	}
}
