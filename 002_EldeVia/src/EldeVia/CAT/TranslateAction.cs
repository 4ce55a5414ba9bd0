/*
 * Moves targeted objects along their local axes by an offset, either at once, over a duration
 * shaped by a curve, or at a speed, with optional ground clamping. Run records the targets and
 * caches the axis flags, the duration or speed and the clamp settings. It then either translates
 * at once and stops, or leaves the work to Update, which advances every target each frame while
 * the action is running. In Continuous mode the offset is read again every frame and Update never
 * stops the action.
 */
using System.Collections.Generic;
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.CAT
{
	[CATegory("Action/Movement")]
	[CATDescription(
		"Moves the targeted object(s) on its local axis.",
		"target: The object(s) to change the position of.",
		"amount: The amount to move the target(s) by.",
		"durationOrSpeed: If using the Duration Movement Type, how long the move should take in seconds. For all else how fast the targets should move to the destination. Set to 0 for instant movement.",
		"curve: If using the Duration Movement Type, the rate of movement over the duration.",
		"movementType: How the target(s) should move.",
		"clampToGround: Should the target(s) be clamped to the ground?",
		"clampDistance: If clamping the target(s) to the ground, how offset between the target(s) and the ground.")]
	public class TranslateAction : CATAction
	{
		[Tooltip("The object(s) to change the position of.")]
		public CATarget target;
		[Tooltip("The amount to move the target(s) by.")]
		public Vector3Value amount;
		[Tooltip("If using the Duration Movement Type, how long the move should take in seconds. For all else how fast the targets should move to the destination. Set to 0 for instant movement.")]
		public FloatValue durationOrSpeed;
		[Tooltip("If using the Duration Movement Type, the rate of movement over the duration.")]
		public AnimationCurve curve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
		[Tooltip("Should moving be enabled on the X-Axis?")]
		public BoolValue x = new BoolValue(true);
		[Tooltip("Should moving be enabled on the Y-Axis?")]
		public BoolValue y = new BoolValue(true);
		[Tooltip("Should moving be enabled on the Z-Axis?")]
		public BoolValue z = new BoolValue(true);
		[Tooltip("How the target(s) should move.")]
		public MovementType movementType;
		[Tooltip("Should the target(s) be clamped to the ground?")]
		public BoolValue clampToGround;
		[Tooltip("If clamping the target(s) to the ground, how offset between the target(s) and the ground.")]
		public FloatValue clampDistance;

		/// <summary>
		/// Seconds since Run started; one value is shared by every target.
		/// </summary>
		float elapsed = 0f;
		List<GameObject> targets;
		List<Vector3> startPositions;
		/// <summary>
		/// Holds the offset from amount, not a world position; the speed modes zero disabled axes
		/// in it.
		/// </summary>
		Vector3 endPosition;

		CATContext context;

		/// <summary>
		/// Settings are read once in Run, so later changes to their sources do not alter a move in
		/// progress.
		/// </summary>
		float cachedDuration;
		bool cachedX;
		bool cachedY;
		bool cachedZ;
		bool cachedClampToGround;
		float cachedClampDistance;

		public override bool IsContinuous { get { return movementType == MovementType.Continuous; } }
		public override bool IsInstant
		{
			get
			{
				// Only a direct zero value outside Continuous mode counts as instant, because a
				// referenced value is known only at run time.
				if (!durationOrSpeed.IsReference && durationOrSpeed.value == 0f && movementType != MovementType.Continuous)
				{
					return true;
				}

				return false;
			}
		}

		public override Deferred Run(CATContext context)
		{
			// A repeated Run while moving returns runDeferred and leaves the recorded targets and
			// settings as they are.
			if (IsRunning) return runDeferred;
			Deferred currentRun = base.Run(context);

			elapsed = 0f;
			startPositions = new List<Vector3>();
			targets = new List<GameObject>();
			target.WithTargets(context,
				obj =>
				{
					if (obj == null) return;
					targets.Add(obj);
					startPositions.Add(obj.transform.position);
				});

			endPosition = amount.GetValue(context);

			if (movementType == MovementType.Continuous) this.context = context;

			cachedDuration = durationOrSpeed.GetValue(context);
			cachedX = x.GetValue(context);
			cachedY = y.GetValue(context);
			cachedZ = z.GetValue(context);
			cachedClampToGround = clampToGround.GetValue(context);
			cachedClampDistance = clampDistance.GetValue(context);

			// A zero or negative value moves the whole offset in one step and ends the action,
			// whatever the movement type.
			if (cachedDuration <= 0f)
			{
				for (int i = 0; i < targets.Count; i++)
				{
					// Translate works in local space by default, so the offset follows each
					// object's own rotation.
					targets[i].transform.Translate(
						new Vector3(cachedX ? endPosition.x : 0,
						cachedY ? endPosition.y : 0,
						cachedZ ? endPosition.z : 0));
				}
				Stop();
			}

			return currentRun;
		}

		void Update()
		{
			if (IsRunning)
			{
				elapsed += Time.deltaTime;

				for (int i = 0; i < targets.Count; i++)
				{
					if (movementType == MovementType.Duration)
					{
						// Each frame moves by the difference between the curve-eased offset now
						// and one frame earlier. For example, with a 2 second duration, an offset
						// of (4,0,0) and the linear curve, going from elapsed 0.5 to 1.0 gives
						// offsets of 1 and 2, a step of 1 on x.
						Vector3 position = Vector3.Lerp(Vector3.zero, endPosition, curve.Evaluate(elapsed / cachedDuration));
						Vector3 lastPosition = Vector3.Lerp(Vector3.zero, endPosition, curve.Evaluate((elapsed - Time.deltaTime) / cachedDuration));
						// Disabled axes do not move, as in the other modes.
						Vector3 step = position - lastPosition;
						targets[i].transform.Translate(new Vector3(cachedX ? step.x : 0, cachedY ? step.y : 0, cachedZ ? step.z : 0));
					}
					else
					{
						if (movementType == MovementType.Continuous) endPosition = amount.GetValue(context);

						// In the speed modes durationOrSpeed is units per second along the
						// direction of the offset.
						Vector3 direction = endPosition.normalized * cachedDuration * Time.deltaTime;

						if (!cachedX)
						{
							direction.x = 0;
							// Zeroing the disabled axis in endPosition as well limits the arrival
							// distance below to the enabled axes.
							endPosition.x = 0;
						}
						if (!cachedY)
						{
							direction.y = 0;
							endPosition.y = 0;
						}
						if (!cachedZ)
						{
							direction.z = 0;
							endPosition.z = 0;
						}

						targets[i].transform.Translate(direction);

						// The arrival check compares the remaining distance with elapsed multiplied
						// by the speed value.
						if (endPosition.magnitude <= elapsed * cachedDuration)
						{
							// For example, an offset of (0,0,6) at speed 2 arrives once elapsed
							// reaches 3. At elapsed 3.1 the corrective move is 6 minus 6.2, so the
							// object is pulled back 0.2 along the offset.
							Vector3 correctiveDirection = endPosition.normalized * (endPosition.magnitude - elapsed * cachedDuration);
							targets[i].transform.Translate(correctiveDirection);
							if (cachedClampToGround) Clamp(targets[i].transform);

							if (movementType != MovementType.Continuous)
							{
								Stop();
								// Stop sets targets to null, so the loop must end here, and later
								// targets are not moved this frame.
								break;
							}
						}

						// Clamping runs every frame in the speed modes, while Duration mode never
						// calls Clamp.
						if (cachedClampToGround) Clamp(targets[i].transform);
					}
				}

				// Duration mode ends after the loop once elapsed reaches the cached duration.
				if (movementType == MovementType.Duration && elapsed >= cachedDuration)
				{
					Stop();
				}
			}
		}

		void Clamp(Transform transform)
		{
			// The ray starts one unit above the object and points down with no length limit. On a
			// hit the object is placed clampDistance above the hit point, and on a miss it stays
			// where it is.
			Ray ray = new Ray(new Vector3(transform.position.x, transform.position.y + 1f, transform.position.z), Vector3.down);
			RaycastHit hit;

			if (Physics.Raycast(ray, out hit))
			{
				transform.position = new Vector3(transform.position.x, hit.point.y + cachedClampDistance, transform.position.z);
			}
		}

		public override bool Stop()
		{
			// Stop drops the lists but does not move any target back.
			targets = null;
			startPositions = null;

			return base.Stop();
		}

		public override List<ValidationResult> Validate()
		{
			var list = base.Validate();

			list.AddRange(ValidateField("target"));
			list.AddRange(ValidateField("durationOrSpeed"));
			list.AddRange(ValidateField("amount"));
			list.AddRange(ValidateField("x"));
			list.AddRange(ValidateField("y"));
			list.AddRange(ValidateField("z"));
			list.AddRange(ValidateField("clampToGround"));
			list.AddRange(ValidateField("clampDistance"));

			if (amount != null && !amount.IsReference && amount.value.sqrMagnitude == 0f)
			{
				list.Add(ValidationResult.Warning(this, "amount", "Translate amount is 0, nothing will happen."));
			}

			if (target != null && target.type == CATargetType.None)
			{
				list.Add(ValidationResult.Warning(this, "target", "No target is specified, nothing will happen."));
			}

			if (durationOrSpeed != null &&
				movementType == MovementType.Duration &&
				!durationOrSpeed.IsReference &&
				durationOrSpeed.value < 0)
			{
				list.Add(ValidationResult.Warning(this, "duration", "Cannot evaluate over a duration less than zero, duration will be treated as if it were 0."));
			}

			if (x != null && y != null && z != null &&
				!x.IsReference && !y.IsReference && !z.IsReference &&
				!x.value && !y.value && !z.value)
			{
				list.Add(ValidationResult.Warning(this, "x", "All axis are disabled, nothing will happen."));
				list.Add(ValidationResult.Warning(this, "y", "All axis are disabled, nothing will happen."));
				list.Add(ValidationResult.Warning(this, "z", "All axis are disabled, nothing will happen."));
			}

			return list;
		}
	}
}
