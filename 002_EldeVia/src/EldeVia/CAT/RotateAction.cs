/*
 * Rotates a set of GameObjects toward an orientation given as Euler angles. The rotation can be
 * instant, follow a curve over a fixed time, run at a fixed angular speed, or spin without end.
 * Run gathers the targets with their starting rotations and builds the target quaternion. Update
 * then advances them each frame until Stop drops the per-run lists.
 */
using EldeVia.CAT.Values;
using System.Collections.Generic;
using UnityEngine;
using ValidationResult = EldeVia.CAT.ValidationResult;
namespace EldeVia.CAT
{
	[CATegory("Action/Movement"), CATDescription("Scales the targeted object(s).", new string[]
	{
		"target: The object(s) to change the rotation of.",
		"size: The orientation to rotate the target(s) to.",
		"durationOrSpeed: If using the Duration Movement Type, how long the move should take in seconds. For all else how fast the targets should move to the destination. Set to 0 for an instant rotation.",
		"movementType: How the target(s) should scale.",
		"curve: If using the Duration Movement Type, the rate of scaling over the duration."
	})]
	public class RotateAction : CATAction
	{
		[Tooltip("The object(s) to change the rotation of.")]
		public CATarget target;
		[Tooltip("The orientation to rotate the target(s) to.")]
		public Vector3Value orientation;
		[Tooltip("If using the Duration Movement Type, how long the move should take in seconds. For all else how fast the targets should move to the destination. Set to 0 for an instant rotation.")]
		public FloatValue durationOrSpeed;
		[Tooltip("If using the Duration Movement Type, the rate of scaling over the duration.")]
		public AnimationCurve curve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
		[Tooltip("How the target(s) should scale.")]
		public MovementType movementType;
		private float elapsed;
		private List<GameObject> targets;
		// startRotations[i] is the rotation targets[i] had when Run gathered it.
		private List<Quaternion> startRotations;
		// An absolute target rotation in Duration and Speed modes. In Continuous mode it acts as
		// an offset applied to each target's current rotation.
		private Quaternion destination;
		// Seconds in Duration mode, degrees per second in the other modes.
		private float cachedDuration;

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
			this.startRotations = new List<Quaternion>();
			this.targets = new List<GameObject>();
			this.target.WithTargets(context, delegate(GameObject obj)
			{
				this.targets.Add(obj);
				this.startRotations.Add(obj.transform.rotation);
			});
			this.destination = default(Quaternion);
			this.destination.eulerAngles = this.orientation.GetValue(context);
			this.cachedDuration = this.durationOrSpeed.GetValue(context);
			// Only an exact zero snaps and stops, and it does so in every mode, including
			// Continuous.
			if (this.cachedDuration == 0f)
			{
				for (int i = 0; i < this.targets.Count; i++)
				{
					this.targets[i].transform.rotation = this.destination;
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
			if (this.movementType == MovementType.Duration)
			{
				this.elapsed += Time.deltaTime;
				for (int i = 0; i < this.targets.Count; i++)
				{
					// Example: a duration of 4 s at elapsed 1 s gives curve input 0.25, a quarter
					// of the way with the default linear curve. Quaternion.Lerp clamps its factor
					// to 0..1.
					this.targets[i].transform.rotation = Quaternion.Lerp(this.startRotations[i], this.destination, this.curve.Evaluate(this.elapsed / this.cachedDuration));
				}
				if (this.elapsed >= this.cachedDuration)
				{
					this.Stop();
				}
			}
			else if (this.movementType == MovementType.Speed)
			{
				int num = 0;
				for (int j = 0; j < this.targets.Count; j++)
				{
					// The step is capped in degrees: 90 per second with a 0.02 s frame turns at
					// most 1.8 degrees.
					this.targets[j].transform.rotation = Quaternion.RotateTowards(this.targets[j].transform.rotation, this.destination, this.cachedDuration * Time.deltaTime);
					// Unity's quaternion equality tolerates tiny differences, so a target that
					// lands on the destination counts as arrived.
					if (this.targets[j].transform.rotation == this.destination)
					{
						num++;
					}
				}
				// Stops only when every target matches in the same frame; an empty target list
				// also matches.
				if (num == this.targets.Count)
				{
					this.Stop();
				}
			}
			else if (this.movementType == MovementType.Continuous)
			{
				for (int k = 0; k < this.targets.Count; k++)
				{
					// The goal is the current rotation times destination, which moves on with the
					// target, so the spin never finishes and only Stop ends it.
					this.targets[k].transform.rotation = Quaternion.RotateTowards(this.targets[k].transform.rotation, this.targets[k].transform.rotation * this.destination, this.cachedDuration * Time.deltaTime);
				}
			}
		}

		public override bool Stop()
		{
			this.targets = null;
			this.startRotations = null;
			return base.Stop();
		}

		public override List<ValidationResult> Validate()
		{
			List<ValidationResult> list = base.Validate();
			list.AddRange(this.ValidateField("target"));
			list.AddRange(this.ValidateField("orientation"));
			list.AddRange(this.ValidateField("durationOrSpeed"));
			if (this.target.type == CATargetType.None)
			{
				list.Add(ValidationResult.Warning(this, "target", "No target is specified, nothing will happen."));
			}
			if (this.movementType == MovementType.Duration && !this.durationOrSpeed.IsReference && this.durationOrSpeed.value < 0f)
			{
				list.Add(ValidationResult.Warning(this, "duration", "Cannot evaluate over a duration less than zero, duration will be treated as if it were 0."));
			}
			return list;
		}
	}
}
