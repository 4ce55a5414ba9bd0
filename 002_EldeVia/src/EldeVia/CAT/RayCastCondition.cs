using System.Collections.Generic;
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.CAT
{
	/// <summary>
	/// Checks either a 3D or 2D ray cast.
	/// </summary>
	[CATegory("Condition/Spatial")]
	[CATDescription("Checks to see if there are any objects between the target(s) and the destination(s).",
		"source: The object(s) to shoot the ray from.",
        "collideTarget: The object to collide with. If none, any object will trigger.",
        "destination: The position(s) where the ray should end.",
        "layerMask: The layer to ignore when checking the RayCast.")]
	public class RayCastCondition : CATCondition
	{
		/// <summary>
		/// The object to shoot the ray from.
		/// </summary>
		[Tooltip("The object(s) to shoot the ray from.")]
		public CATarget source;

		/// <summary>
		/// The object(s) to hit with the RayCast. If none, any object will trigger it.
		/// </summary>
		[Tooltip("The object(s) to hit with the RayCast. If none, any object will trigger it.")]
		public CATarget collideTarget;

		/// <summary>
		/// The object(s) where the ray should end.
		/// </summary>
		[Tooltip("The position(s) where the ray should end.")]
		public CATargetPosition destination;

		/// <summary>
		/// The layer to collide with.
		/// </summary>
		[Tooltip("The layer to ignore when checking the RayCast.")]
		public LayerMaskValue layerMask = new LayerMaskValue(-1);

		/// <summary>
		/// Parameters for if the evaluation passes or fails.
		/// </summary>
		[Tooltip("For multiple target positions, how many need to hit something in order to fire.")]
		public EvaluationRequirement evaluationRequirement = EvaluationRequirement.Any;

		/// <summary>
		/// The actual check.
		/// </summary>
		protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
		{
			// The count is kept in a one-element array so the nested lambdas can increment it.
			int[] current = new int[1];
			int total = 0;
			
			// The collide targets are resolved once before any rays are cast and reused for every
			// source and destination.
			List<GameObject> targets = collideTarget.GetTargets(context);

			source.WithTargets(context, (GameObject obj) =>
			{
				bool hasHitTarget = false;
				destination.WithPositions(context, (Vector3 dest) =>
				{
					// Each source counts at most one hit, so current can never exceed the number
					// of sources.
					if (hasHitTarget)
					{
						return;
					}
					
					// Both hit structs start empty, so a cast that never runs leaves its collider
					// null for the filter below.
					RaycastHit hit = new RaycastHit();
					RaycastHit2D hit2D = new RaycastHit2D();

					Vector3 trueDir = dest - obj.transform.position;

					Debug.DrawLine(obj.transform.position, dest, Color.red, 5);

					// The 3D cast runs first, and the 2D cast only runs if the 3D cast hits
					// nothing. The ray length is the distance to the destination, so anything
					// beyond the destination is ignored.
					if (!Physics.Raycast(new Ray(obj.transform.position, trueDir.normalized), out hit, trueDir.magnitude, layerMask.GetValue(context).value))
					{
						hit2D = Physics2D.Raycast(obj.transform.position, trueDir.normalized, trueDir.magnitude, layerMask.GetValue(context).value);
						if (hit2D.collider == null)
						{
							return;
						}
					}

					if (collideTarget.type != CATargetType.None)
					{
						// Only the first collider hit is tested against the filter, so an obstacle
						// hit before the wanted target counts as a miss.
						if ((hit.collider == null || !targets.Contains(hit.collider.gameObject)) &&
							(hit2D.collider == null || !targets.Contains(hit2D.collider.gameObject)))
						{
							return;
						}
					}

					current[0]++;
					hasHitTarget = true;
				});

				// total counts sources rather than rays, which is what evaluationRequirement is
				// measured against.
				total++;
			});

			current[0] = Mathf.Clamp(current[0], 0, total);
			return Deferred.Succeed(EvaluationUtilities.Evaluate(evaluationRequirement, current[0], total));
		}

		/// <summary>
		/// Ensures that this condition is properly configured.
		/// </summary>
		public override List<ValidationResult> Validate()
		{
			List<ValidationResult> results = base.Validate();

			results.AddRange(ValidateField("source"));
			results.AddRange(ValidateField("destination"));
			results.AddRange(ValidateField("layerMask"));

			if (source.type == CATargetType.None)
			{
				results.Add(ValidationResult.Warning(this, "source", "No source is specified, nothing will happen."));
			}

			return results;
		}
	}
}
