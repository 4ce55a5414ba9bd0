/*
 * Changes the local scale of a set of GameObjects toward a given size, with per-axis flags
 * choosing which components change. The change can be instant, follow a curve over a fixed time,
 * or run at a fixed rate per second. Run gathers the targets and their starting scales and caches
 * every setting. Update then advances each target every frame until Duration time runs out or
 * every target has arrived, and Stop drops the per-run lists. EndScaleFor builds the goal for the
 * rate-based modes so that disabled axes always match the target's current scale.
 */
using EldeVia.CAT.Values;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using ValidationResult = EldeVia.CAT.ValidationResult;
namespace EldeVia.CAT
{
	[CATegory("Action/Movement"), CATDescription("Scales the targeted object(s).", new string[]
	{
		"target: The object(s) to change the scale of.",
		"size: The size to scale the target(s) to.",
		"duration: If using the Duration Movement Type, how long the scaling should take in seconds. Set to 0 for it to happen instantly.",
		"curve: If using the Duration Movement Type, the rate of scaling over the duration.",
		"movementType: How the target(s) should scale.",
		"x: Should scaling be enabled on the X-Axis?",
		"y: Should scaling be enabled on the Y-Axis?",
		"z: Should scaling be enabled on the Z-Axis?"
	})]
	public class ScaleAction : CATAction
	{
		[Tooltip("The object(s) to change the scale of.")]
		public CATarget target;
		[Tooltip("The size to scale the target(s) to.")]
		public Vector3Value size;
		// FormerlySerializedAs makes data saved under the earlier field name load into this field.
		[FormerlySerializedAs("duration"), Tooltip("If using the Duration Movement Type, how long the scaling should take in seconds. Set to 0 for it to happen instantly.")]
		public FloatValue durationOrSpeed;
		[Tooltip("How the target(s) should scale.")]
		public MovementType movementType;
		[Tooltip("If using the Duration Movement Type, the rate of scaling over the duration.")]
		public AnimationCurve curve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
		[Tooltip("Should scaling be enabled on the X-Axis?")]
		public BoolValue x = new BoolValue(true);
		[Tooltip("Should scaling be enabled on the Y-Axis?")]
		public BoolValue y = new BoolValue(true);
		[Tooltip("Should scaling be enabled on the Z-Axis?")]
		public BoolValue z = new BoolValue(true);
		private float elapsed;
		private List<GameObject> targets;
		// startScales[i] is the local scale targets[i] had when Run gathered it.
		private List<Vector3> startScales;
		private Vector3 endScale;
		// Seconds in Duration mode, scale units per second otherwise.
		private float cachedDuration;
		private bool cachedX;
		private bool cachedY;
		private bool cachedZ;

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
				// Only a literal zero can be known ahead of time; a referenced value is resolved
				// in Run.
				return !this.durationOrSpeed.IsReference && this.durationOrSpeed.value == 0f && this.movementType != MovementType.Continuous;
			}
		}

		public override Deferred Run(CATContext context)
		{
			if (this.IsRunning)
			{
				return this.runDeferred;
			}
			Deferred result = base.Run(context);
			this.elapsed = 0f;
			this.startScales = new List<Vector3>();
			this.targets = new List<GameObject>();
			this.target.WithTargets(context, delegate(GameObject obj)
			{
				this.targets.Add(obj);
				this.startScales.Add(obj.transform.localScale);
			});
			this.endScale = this.size.GetValue(context);
			this.cachedDuration = this.durationOrSpeed.GetValue(context);
			this.cachedX = this.x.GetValue(context);
			this.cachedY = this.y.GetValue(context);
			this.cachedZ = this.z.GetValue(context);
			// A non-positive value applies the size at once on the enabled axes and ends the run
			// in every mode, including Continuous.
			if (this.cachedDuration <= 0f)
			{
				Vector3 value = this.size.GetValue(context);
				for (int i = 0; i < this.targets.Count; i++)
				{
					this.targets[i].transform.localScale = new Vector3((!this.cachedX) ? this.targets[i].transform.localScale.x : value.x, (!this.cachedY) ? this.targets[i].transform.localScale.y : value.y, (!this.cachedZ) ? this.targets[i].transform.localScale.z : value.z);
				}
				this.Stop();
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
					// Disabled axes take the start scale as their goal, so the lerp leaves them
					// unchanged.
					Vector3 b = new Vector3(this.endScale.x, this.endScale.y, this.endScale.z);
					if (!this.cachedX)
					{
						b.x = this.startScales[i].x;
					}
					if (!this.cachedY)
					{
						b.y = this.startScales[i].y;
					}
					if (!this.cachedZ)
					{
						b.z = this.startScales[i].z;
					}
					// Example: with a duration of 2 s, elapsed 1 s, start (1,1,1), size (3,3,3)
					// and a linear curve, the factor 0.5 gives a scale of (2,2,2). Vector3.Lerp
					// clamps the factor to 0..1.
					this.targets[i].transform.localScale = Vector3.Lerp(this.startScales[i], b, this.curve.Evaluate(this.elapsed / this.cachedDuration));
				}
				else
				{
					// Rate-based modes move along a straight line in scale space toward the goal.
					// A target already at its goal gets a zero direction and does not move.
					Vector3 normalized = (this.EndScaleFor(this.targets[i].transform.localScale) - this.targets[i].transform.localScale).normalized;
					Vector3 step = normalized * this.cachedDuration * Time.deltaTime;
					if (!this.cachedX)
					{
						step.x = 0f;
					}
					if (!this.cachedY)
					{
						step.y = 0f;
					}
					if (!this.cachedZ)
					{
						step.z = 0f;
					}
					this.targets[i].transform.localScale += step;
					// Arrival is measured against the end scale on enabled axes only.
					Vector3 end = this.EndScaleFor(this.targets[i].transform.localScale);
					// Example: scaling x from 1 to 2 at rate 1 with 0.1 s frames adds about 0.1
					// per frame. Once about 0.1 or less remains, the scale snaps to 2 instead of
					// overshooting.
					if ((this.targets[i].transform.localScale - end).magnitude <= this.cachedDuration * Time.deltaTime)
					{
						this.targets[i].transform.localScale = end;
						// Continuous mode never stops here and keeps every target held at its
						// goal.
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
			}
			// Duration mode ends by time; the last frame has a curve input of at least 1.
			if (this.movementType == MovementType.Duration && this.elapsed >= this.cachedDuration)
			{
				this.Stop();
			}
		}

		public override bool Stop()
		{
			this.targets = null;
			this.startScales = null;
			return base.Stop();
		}

		private Vector3 EndScaleFor(Vector3 current)
		{
			// Takes enabled axes from endScale and disabled ones from current, so differences on
			// disabled axes never count toward direction or arrival.
			return new Vector3(this.cachedX ? this.endScale.x : current.x, this.cachedY ? this.endScale.y : current.y, this.cachedZ ? this.endScale.z : current.z);
		}

		public override List<ValidationResult> Validate()
		{
			List<ValidationResult> list = base.Validate();
			list.AddRange(this.ValidateField("target"));
			list.AddRange(this.ValidateField("size"));
			list.AddRange(this.ValidateField("duration"));
			list.AddRange(this.ValidateField("x"));
			list.AddRange(this.ValidateField("y"));
			list.AddRange(this.ValidateField("z"));
			if (this.target.type == CATargetType.None)
			{
				list.Add(ValidationResult.Warning(this, "target", "No target is specified, nothing will happen."));
			}
			// These warnings look only at literal values, since referenced values are unknown
			// until Run.
			if (this.movementType == MovementType.Duration && !this.durationOrSpeed.IsReference && this.durationOrSpeed.value < 0f)
			{
				list.Add(ValidationResult.Warning(this, "duration", "Cannot evaluate over a duration less than zero, duration will be treated as if it were 0."));
			}
			if (!this.x.IsReference && !this.y.IsReference && !this.z.IsReference && !this.x.value && !this.y.value && !this.z.value)
			{
				list.Add(ValidationResult.Warning(this, "x", "All axis are disabled, nothing will happen."));
				list.Add(ValidationResult.Warning(this, "y", "All axis are disabled, nothing will happen."));
				list.Add(ValidationResult.Warning(this, "z", "All axis are disabled, nothing will happen."));
			}
			return list;
		}
	}
}
