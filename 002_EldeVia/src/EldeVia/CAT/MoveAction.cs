/*
 * Moves a set of GameObjects toward a resolved destination position. The move can happen
 * instantly, along a curve over a fixed time, at a fixed speed, or continuously chasing a
 * destination that is re-read every frame. Run resolves the targets, records their start positions
 * and snapshots every setting into cached fields. It then either snaps the targets at once or
 * leaves the work to Update, which advances them each frame until Stop clears the per-run lists.
 * Axis flags limit which coordinates change, and ground clamping re-seats targets on whatever
 * surface a downward raycast hits.
 */
using EldeVia.CAT.Values;
using System.Collections.Generic;
using UnityEngine;
using ValidationResult = EldeVia.CAT.ValidationResult;
namespace EldeVia.CAT
{
	[CATegory("Action/Movement"), CATDescription("Moves the targeted object(s).", new string[]
	{
		"target: The object(s) to change the position of.",
		"destination: The position to move the target(s) to.",
		"durationOrSpeed: If using the Duration Movement Type, how long the move should take in seconds. For all else how fast the targets should move to the destination. Set to 0 for instant movement.",
		"curve: If using the Duration Movement Type, the rate of movement over the duration.",
		"movementType: How the target(s) should move.",
		"x: Should moving be enabled on the X-Axis?",
		"y: Should moving be enabled on the Y-Axis?",
		"z: Should moving be enabled on the Z-Axis?",
		"clampToGround: Should the target(s) be clamped to the ground?",
		"clampDistance: If clamping the target(s) to the ground, how offset between the target(s) and the ground."
	})]
	public class MoveAction : CATAction
	{
		[Tooltip("The object(s) to change the position of.")]
		public CATarget target;
		[Tooltip("The position to move the target(s) to.")]
		public CATargetPosition destination;
		[Tooltip("If using the Duration Movement Type, how long the move should take in seconds. For all else how fast the targets should move to the destination. Set to 0 for instant movement.")]
		public FloatValue durationOrSpeed;
		[Tooltip("If using the Duration Movement Type, the rate of movement over the duration.")]
		public AnimationCurve curve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
		[Tooltip("How the target(s) should move.")]
		public MovementType movementType;
		[Tooltip("Should moving be enabled on the X-Axis?")]
		public BoolValue x = new BoolValue(true);
		[Tooltip("Should moving be enabled on the Y-Axis?")]
		public BoolValue y = new BoolValue(true);
		[Tooltip("Should moving be enabled on the Z-Axis?")]
		public BoolValue z = new BoolValue(true);
		[Tooltip("Should the target(s) be clamped to the ground?")]
		public BoolValue clampToGround;
		[Tooltip("If clamping the target(s) to the ground, how offset between the target(s) and the ground.")]
		public FloatValue clampDistance;
		// Seconds since Run started. Only Duration mode reads it, as the curve input elapsed /
		// cachedDuration.
		private float elapsed;
		// Parallel to startPositions: startPositions[i] is where targets[i] stood when Run
		// gathered it. Both lists are null between runs.
		private List<GameObject> targets;
		private List<Vector3> startPositions;
		// Only the first resolved destination position is used. Continuous mode overwrites it each
		// frame, and Speed mode overwrites disabled axes with the current target's coordinate.
		private Vector3 endPosition;
		// Kept only for Continuous mode, so Update can re-resolve the destination with the same
		// context.
		private CATContext context;
		// Holds a duration in seconds in Duration mode and a speed in units per second otherwise,
		// read once in Run.
		private float cachedDuration;
		private bool cachedX;
		private bool cachedY;
		private bool cachedZ;
		private bool cachedClampToGround;
		private float cachedClampDistance;

		public override bool IsContinuous
		{
			get
			{
				return this.movementType == MovementType.Continuous;
			}
		}

		public override bool IsInstant
		{
			get
			{
				// Only a literal zero can be known ahead of time. A referenced value is resolved
				// in Run, so the action is not reported as instant even if that value turns out to
				// be 0.
				return !this.durationOrSpeed.IsReference && this.durationOrSpeed.value == 0f && this.movementType != MovementType.Continuous;
			}
		}

		public override Deferred Run(CATContext context)
		{
			// A second Run while the move is in progress hands back the existing deferred instead
			// of restarting from new start positions.
			if (this.IsRunning)
			{
				return this.runDeferred;
			}
			Deferred result = base.Run(context);
			this.elapsed = 0f;
			this.startPositions = new List<Vector3>();
			this.targets = new List<GameObject>();
			this.target.WithTargets(context, delegate(GameObject obj)
			{
				this.targets.Add(obj);
				this.startPositions.Add(obj.transform.position);
			});
			List<Vector3> positions = this.destination.GetPositions(context);
			// With no destination there is nothing to move toward, so the run ends right after it
			// started.
			if (positions.Count == 0)
			{
				this.Stop();
				return result;
			}
			this.endPosition = positions[0];
			if (this.movementType == MovementType.Continuous)
			{
				this.context = context;
			}
			// All settings are read once here, so later changes to referenced values do not affect
			// a move already running.
			this.cachedDuration = this.durationOrSpeed.GetValue(context);
			this.cachedX = this.x.GetValue(context);
			this.cachedY = this.y.GetValue(context);
			this.cachedZ = this.z.GetValue(context);
			this.cachedClampToGround = this.clampToGround.GetValue(context);
			this.cachedClampDistance = this.clampDistance.GetValue(context);
			// Zero or negative values snap each target onto the enabled axes. Continuous mode
			// keeps running, so Update keeps snapping to the moving destination.
			if (this.cachedDuration <= 0f)
			{
				for (int i = 0; i < this.targets.Count; i++)
				{
					Vector3 position = this.targets[i].transform.position;
					this.targets[i].transform.position = new Vector3((!this.cachedX) ? position.x : this.endPosition.x, (!this.cachedY) ? position.y : this.endPosition.y, (!this.cachedZ) ? position.z : this.endPosition.z);
				}
				if (this.movementType != MovementType.Continuous)
				{
					this.Stop();
				}
			}
			return result;
		}

		private void Update()
		{
			if (!base.IsRunning)
			{
				return;
			}
			this.elapsed += Time.deltaTime;
			bool allArrived = true;
			for (int i = 0; i < this.targets.Count; i++)
			{
				if (this.movementType == MovementType.Duration)
				{
					// Example: a duration of 2 s and elapsed 0.5 s give curve input 0.25, so with
					// the default linear curve the target sits a quarter of the way from its
					// start. Vector3.Lerp clamps its factor to 0..1, so curve values outside that
					// range hold the target at an end.
					Vector3 lerped = Vector3.Lerp(this.startPositions[i], this.endPosition, this.curve.Evaluate(this.elapsed / this.cachedDuration));
					Vector3 current = this.targets[i].transform.position;
					this.targets[i].transform.position = new Vector3(this.cachedX ? lerped.x : current.x, this.cachedY ? lerped.y : current.y, this.cachedZ ? lerped.z : current.z);
				}
				else
				{
					if (this.movementType == MovementType.Continuous)
					{
						// Re-read inside the per-target loop, so with several targets the
						// destination is resolved once per target each frame.
						List<Vector3> positions = this.destination.GetPositions(this.context);
						if (positions.Count != 0)
						{
							this.endPosition = positions[0];
						}
					}
					// Reached only in Continuous mode, because Run already ended the other modes
					// when the value is non-positive. Every target is snapped each frame.
					if (this.cachedDuration <= 0f)
					{
						for (int j = 0; j < this.targets.Count; j++)
						{
							Vector3 position = this.targets[j].transform.position;
							this.targets[j].transform.position = new Vector3((!this.cachedX) ? position.x : this.endPosition.x, (!this.cachedY) ? position.y : this.endPosition.y, (!this.cachedZ) ? position.z : this.endPosition.z);
						}
						if (this.movementType != MovementType.Continuous)
						{
							this.Stop();
						}
					}
					else
					{
						// Example: a speed of 5 and a 0.02 s frame give a step of 0.1 units along
						// the straight line toward the destination.
						Vector3 normalized = (this.endPosition - this.targets[i].transform.position).normalized;
						Vector3 b = normalized * this.cachedDuration * Time.deltaTime;
						if (!this.cachedX)
						{
							b.x = 0f;
							// Pinning the destination's coordinate to the target's own keeps a
							// disabled axis out of both the step and the arrival check.
							this.endPosition.x = this.targets[i].transform.position.x;
						}
						if (!this.cachedY)
						{
							b.y = 0f;
							this.endPosition.y = this.targets[i].transform.position.y;
						}
						if (!this.cachedZ)
						{
							b.z = 0f;
							this.endPosition.z = this.targets[i].transform.position.z;
						}
						this.targets[i].transform.position += b;
						Vector3 vector = this.targets[i].transform.position - this.endPosition;
						if (!this.cachedX)
						{
							vector.x = 0f;
						}
						if (!this.cachedY)
						{
							vector.y = 0f;
						}
						if (!this.cachedZ)
						{
							vector.z = 0f;
						}
						// Arrival means the remaining distance is no more than one frame's step,
						// so the target is snapped rather than overshooting.
						if (vector.magnitude <= this.cachedDuration * Time.deltaTime)
						{
							this.targets[i].transform.position = this.endPosition;
							if (this.cachedClampToGround)
							{
								this.Clamp(this.targets[i].transform);
							}
							// The action stops once every target has arrived.
							if (this.movementType != MovementType.Continuous && allArrived && i == this.targets.Count - 1)
							{
								this.Stop();
								break;
							}
						}
						else
						{
							allArrived = false;
						}
					}
					// Clamping runs every frame in Speed and Continuous modes after the target has
					// moved, so the ground height overrides any vertical step.
					if (this.cachedClampToGround)
					{
						this.Clamp(this.targets[i].transform);
					}
				}
			}
			// Duration mode ends by time, not by distance; the last frame has a curve input of at
			// least 1.
			if (this.movementType == MovementType.Duration && this.elapsed >= this.cachedDuration)
			{
				this.Stop();
			}
		}

		private void Clamp(Transform transform)
		{
			RaycastHit raycastHit;
			// The ray starts one unit above the target, so the surface right under a target that
			// sits on it can still be hit. With no hit, the position is left unchanged.
			if (Physics.Raycast(new Vector3(transform.position.x, transform.position.y + 1f, transform.position.z), -Vector3.up, out raycastHit))
			{
				transform.position = new Vector3(transform.position.x, raycastHit.point.y + this.cachedClampDistance, transform.position.z);
			}
		}

		public override bool Stop()
		{
			// The per-run lists are dropped here; the next Run rebuilds them.
			this.targets = null;
			this.startPositions = null;
			return base.Stop();
		}

		public override List<ValidationResult> Validate()
		{
			List<ValidationResult> list = base.Validate();
			list.AddRange(this.ValidateField("target"));
			list.AddRange(this.ValidateField("durationOrSpeed"));
			list.AddRange(this.ValidateField("destination"));
			list.AddRange(this.ValidateField("x"));
			list.AddRange(this.ValidateField("y"));
			list.AddRange(this.ValidateField("z"));
			list.AddRange(this.ValidateField("clampToGround"));
			list.AddRange(this.ValidateField("clampDistance"));
			// These warnings look only at literal values, since referenced values are unknown
			// until Run.
			if (this.target != null && this.target.type == CATargetType.None)
			{
				list.Add(ValidationResult.Warning(this, "target", "No target is specified, nothing will happen."));
			}
			if (this.durationOrSpeed != null && this.movementType == MovementType.Duration && !this.durationOrSpeed.IsReference && this.durationOrSpeed.value < 0f)
			{
				list.Add(ValidationResult.Warning(this, "duration", "Cannot evaluate over a duration less than zero, duration will be treated as if it were 0."));
			}
			if (this.x != null && this.y != null && this.z != null && !this.x.IsReference && !this.y.IsReference && !this.z.IsReference && !this.x.value && !this.y.value && !this.z.value)
			{
				list.Add(ValidationResult.Warning(this, "x", "All axis are disabled, nothing will happen."));
				list.Add(ValidationResult.Warning(this, "y", "All axis are disabled, nothing will happen."));
				list.Add(ValidationResult.Warning(this, "z", "All axis are disabled, nothing will happen."));
			}
			return list;
		}
	}
}
