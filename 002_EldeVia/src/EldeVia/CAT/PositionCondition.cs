using System.Collections.Generic;
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.CAT
{
	/// <summary>
	/// Evaluates whether or not the current target's position is equal to the target position.
	/// </summary>
	[CATegory("Condition/Spatial")]
	[CATDescription("Evaluates the target's position and compares it against the specified position.", 
		"target: The object(s) to check the position of.", 
		"position: The position to compare the target position(s) against.", 
		"comparison: How to compare the two positions.", 
		"x: Include X Position values in the evaluation?", 
		"y: Include Y Position values in the evaluation?", 
		"z: Include Z Position values in the evaluation?", 
		"range: If using the Range Comparison, the range that the target position should be in compared to the position to be considered valid.")]
	public class PositionCondition : CATCondition
	{
        /// <summary>
        /// The object(s) to check the position of.
        /// </summary>
		[Tooltip("The object(s) to check the position of.")]
		public CATarget target;

        /// <summary>
        /// The position to compare the target position(s) against.
        /// </summary>
		[Tooltip("The position to compare the target position(s) against.")]
		public CATargetPosition position;

        /// <summary>
        /// Include X Position values in the evaluation?
        /// </summary>
		[Tooltip("Include X Position values in the evaluation?")]
		public BoolValue x = new BoolValue(true);

        /// <summary>
        /// Include Y Position values in the evaluation?
        /// </summary>
		[Tooltip("Include Y Position values in the evaluation?")]
		public BoolValue y = new BoolValue(true);

        /// <summary>
        /// Include Z Position values in the evaluation?
        /// </summary>
		[Tooltip("Include Z Position values in the evaluation?")]
		public BoolValue z = new BoolValue(true);

        /// <summary>
		/// How to compare the two positions.
		/// </summary>
		[Tooltip("How to compare the two positions.")]
		public ComparisonType comparison;

        /// <summary>
		/// If using the Range Comparison, the range that the target position should be in compared to the position to be considered valid.
		/// </summary>
		[Tooltip("If using the Range Comparison, the range that the target position should be in compared to the position to be considered valid.")]
		public FloatValue range;

        /// <summary>
        /// The actual check!
        /// </summary>
		protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
		{
			// Success is judged by whether this check added any new targets, so targets already in
			// the list before the check never make it pass.
			int oldCount = newTargets.Count;

			target.WithTargets(context, (GameObject obj) =>
			{
				position.WithTargetsAndPositions(context, (GameObject tobj, Vector3 pos) =>
				{
					// obj is the object being tested, while tobj is the target paired with pos; it
					// is obj that is added on a match.
					Vector3 transPos = obj.transform.position;
					// diff is target minus reference, so GreaterThan means the target lies at a
					// higher coordinate on that axis. For example, target x 5 and reference x 3
					// give diff.x 2, which passes.
					Vector3 diff = transPos - pos;
					
					// Each enabled axis must pass on its own. A return leaves only this pairing
					// and moves on to the next one.
					if (x.GetValue(context))
					{
						switch (comparison)
						{
							case ComparisonType.Equal:
								if (diff.x != 0)
								{
									return;
								}
								break;
							case ComparisonType.GreaterThan:
								if (diff.x <= 0)
								{
									return;
								}
								break;
							case ComparisonType.InRange:
								// InRange uses a strict less-than test, so a difference exactly
								// equal to range fails. A range of 0 therefore never passes.
								if (Mathf.Abs(transPos.x - pos.x) >= range.GetValue(context))
								{
									return;
								}
								break;
							case ComparisonType.LessThan:
								if (diff.x >= 0)
								{
									return;
								}
								break;

							case ComparisonType.NotEqual:
								if (diff.x == 0)
								{
									return;
								}
								break;
						}
					}

					// The y axis follows the same rules as x.
					if (y.GetValue(context))
					{
						switch (comparison)
						{
							case ComparisonType.Equal:
								if (diff.y != 0)
								{
									return;
								}
								break;
							case ComparisonType.GreaterThan:
								if (diff.y <= 0)
								{
									return;
								}
								break;
							case ComparisonType.InRange:
								if (Mathf.Abs(transPos.y - pos.y) >= range.GetValue(context))
								{
									return;
								}
								break;
							case ComparisonType.LessThan:
								if (diff.y >= 0)
								{
									return;
								}
								break;

							case ComparisonType.NotEqual:
								if (diff.y == 0)
								{
									return;
								}
								break;
						}
					}

					// The z axis follows the same rules as x.
					if (z.GetValue(context))
					{
						switch (comparison)
						{
							case ComparisonType.Equal:
								if (diff.z != 0)
								{
									return;
								}
								break;
							case ComparisonType.GreaterThan:
								if (diff.z <= 0)
								{
									return;
								}
								break;
							case ComparisonType.InRange:
								if (Mathf.Abs(transPos.z - pos.z) >= range.GetValue(context))
								{
									return;
								}
								break;
							case ComparisonType.LessThan:
								if (diff.z >= 0)
								{
									return;
								}
								break;

							case ComparisonType.NotEqual:
								if (diff.z == 0)
								{
									return;
								}
								break;
						}
					}

					// Duplicates are skipped so a target matched by several pairings is listed
					// once and changes the count only once.
					if (!newTargets.Contains(obj))
					{
						newTargets.Add(obj);
					}
				});
			});

			// When every axis is disabled, each pairing reaches the add step, so the check passes
			// for any pairing that has a target not already listed.
			if (newTargets.Count != oldCount)
			{
				return Deferred.Succeed(true);
			}
			else
			{
				return Deferred.Succeed(false);
			}
		}

		#region VALIDATION

        /// <summary>
        /// Ensures that this condition is properly configured.
        /// </summary>
		public override List<ValidationResult> Validate()
		{
			List<ValidationResult> results = base.Validate();

			results.AddRange(ValidateField("target"));
			results.AddRange(ValidateField("position"));
			results.AddRange(ValidateField("x"));
			results.AddRange(ValidateField("y"));
			results.AddRange(ValidateField("z"));
			results.AddRange(ValidateField("range"));

			if (target.type == CATargetType.None)
			{
				results.Add(ValidationResult.Warning(this, "target", "No target is specified, nothing will happen."));
			}

			if (!range.IsReference && range.value < 0)
			{
				results.Add(ValidationResult.Warning(this, "range", "Range should not be less than 0."));
			}

			// Only literal values can be checked here; referenced values are resolved at runtime
			// and are never flagged.
			if (!x.IsReference && !y.IsReference && !z.IsReference && !x.value && !y.value && !z.value)
			{
				results.Add(ValidationResult.Warning(this, "x", "X, Y, and Z position evaluations are all disabled. Nothing will happen."));
				results.Add(ValidationResult.Warning(this, "y", "X, Y, and Z position evaluations are all disabled. Nothing will happen."));
				results.Add(ValidationResult.Warning(this, "z", "X, Y, and Z position evaluations are all disabled. Nothing will happen."));
			}

			return results;
		}

		#endregion VALIDATION
	}
}
