/*
 * Writes a random Vector3 into a referenced value, drawing each axis independently between the
 * matching axes of minValue and maxValue. Run saves the current value, then writes the random one;
 * without revertOnStop it stops at once, while with it the action stays running and Stop writes
 * the saved value back through the same context. Validate checks literal ranges axis by axis and
 * requires the target to be a reference.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace EldeVia.CAT
{
	/// <summary>
	/// Generates a random Vector3 and sets it to the targeted value.
	/// </summary>
	[CATegory("Action/Random")]
	[CATDescription("Generates a random Vector3 and sets it to the targeted value.",
					"target: The value to set the random Vector3 to.",
					"minValue: The smallest floats for each axis that the random number should be. Each " +
					"axis is inclusive, meaning only numbers equal to or greater than the value " +
					"will be generated.",
					"maxValue: The largest floats for each axis that the random number should be. Each " +
					"axis is inclusive, meaning only numbers less than or equal to the value will " +
					"be generated.",
					"revertOnStop: Saves the target value and resets it to the target if the Action " +
					"stops."
					)]
	public class SetRandomVector3Action : CATAction
	{
		/// <value>The value to set the random Vector3 to.</value>
		[Tooltip("The value to set the random Vector3 to.")]
		[FormerlySerializedAs("target")]
		public Values.Vector3Value targetValue = new Values.Vector3Value(CATargetType.Owner);
		/// <value>The smallest floats for each axis that the random number should be. Each axis is inclusive, meaning only numbers equal to or greater than the value will be generated.</value>
		[Tooltip("The smallest floats for each axis that the random number should be. Each axis is inclusive, meaning only numbers equal to or greater than the value will be generated.")]
		public Values.Vector3Value minValue;
		/// <value>The largest floats for each axis that the random number should be. Each axis is inclusive, meaning only numbers less than or equal to the value will be generated.</value>
		[Tooltip("The largest floats for each axis that the random number should be. Each axis is inclusive, meaning only numbers less than or equal to the value will be generated.")]
		public Values.Vector3Value maxValue = new Values.Vector3Value(new Vector3(1, 1, 1));
		/// <value>Saves the target value and resets it to the target if the Action stops.</value>
		[Tooltip("Saves the target value and resets it to the target if the Action stops.")]
		public bool revertOnStop;

		/// <summary>
		/// Context Run wrote into, kept so Stop can restore the value in the same place; cleared
		/// after the revert.
		/// </summary>
		private CATContext originalContext;
		/// <summary>
		/// Target value before the random write, restored by Stop when revertOnStop is set.
		/// </summary>
		private Vector3 originalValue;

		/// <summary>
		/// Staying running is what lets a later Stop perform the revert; without revertOnStop the
		/// action is instant.
		/// </summary>
		public override bool IsContinuous
		{
			get
			{
				return revertOnStop;
			}
		}

		public override bool IsInstant
		{
			get
			{
				return !revertOnStop;
			}
		}

		public override Deferred Run(CATContext context)
		{
			// A repeated Run while running goes to the base without drawing a new value or
			// overwriting the saved one.
			if (IsRunning)
			{
				return base.Run(context);
			}

			Deferred deferred = base.Run(context);
			// Saved before the write so the revert brings back the value from before this run.
			this.originalValue = targetValue.GetValue(context);
			Vector3 minValue = this.minValue.GetValue(context);
			Vector3 maxValue = this.maxValue.GetValue(context);
			// Unity's float Random.Range includes both ends, and each axis is drawn on its own:
			// for min (0, 0, 0) and max (1, 2, 3), x falls in 0..1, y in 0..2 and z in 0..3.
			Vector3 randomValue = new Vector3(Random.Range(minValue.x, maxValue.x), Random.Range(minValue.y, maxValue.y), Random.Range(minValue.z, maxValue.z));
			targetValue.SetValue(context, randomValue);
			if (!revertOnStop)
			{
				Stop();
			}
			else
			{
				// Only the reverting path keeps the context, since the immediate Stop in the other
				// branch does not revert.
				this.originalContext = context;
			}
			return deferred;
		}
		
		public override bool Stop()
		{
			if (!IsRunning)
			{
				return false;
			}

			if (revertOnStop)
			{
				// Writes through the saved context, not any later one, so the same target that was
				// randomized gets its old value.
				targetValue.SetValue(this.originalContext, this.originalValue);
				this.originalContext = null;
			}

			return base.Stop();
		}

		public override List<ValidationResult> Validate()
		{
			var result = base.Validate();
			result.AddRange(ValidateField("target"));
			result.AddRange(ValidateField("minValue"));
			result.AddRange(ValidateField("maxValue"));

			// Range checks apply only when both bounds are literals, since referenced bounds are
			// unknown until Run. Equal axes warn on both fields because only that one number can
			// be produced, and a reversed axis gives an error on maxValue.
			if(!maxValue.IsReference && !minValue.IsReference && maxValue.value.x == minValue.value.x)
			{
				result.Add(ValidationResult.Warning(this, "maxValue", "This will generate the number " + maxValue.value + " for the X-Axis as minValue is inclusive and maxValue is inclusive."));
				result.Add(ValidationResult.Warning(this, "minValue", "This will generate the number " + maxValue.value + " for the X-Axis as minValue is inclusive and maxValue is inclusive."));
			}
			else if(!maxValue.IsReference && !minValue.IsReference && maxValue.value.x < minValue.value.x)
			{
				result.Add(ValidationResult.Error(this, "maxValue", "The X-Axis maxValue cannot be less than the X-Axis minValue"));
			}

			if(!maxValue.IsReference && !minValue.IsReference && maxValue.value.y == minValue.value.y)
			{
				result.Add(ValidationResult.Warning(this, "maxValue", "This will generate the number " + maxValue.value + " for the Y-Axis as minValue is inclusive and maxValue is inclusive."));
				result.Add(ValidationResult.Warning(this, "minValue", "This will generate the number " + maxValue.value + " for the Y-Axis as minValue is inclusive and maxValue is inclusive."));
			}
			else if(!maxValue.IsReference && !minValue.IsReference && maxValue.value.y < minValue.value.y)
			{
				result.Add(ValidationResult.Error(this, "maxValue", "The Y-Axis maxValue cannot be less than the Y-Axis minValue"));
			}

			if(!maxValue.IsReference && !minValue.IsReference && maxValue.value.z == minValue.value.z)
			{
				result.Add(ValidationResult.Warning(this, "maxValue", "This will generate the number " + maxValue.value + " for the Z-Axis as minValue is inclusive and maxValue is inclusive."));
				result.Add(ValidationResult.Warning(this, "minValue", "This will generate the number " + maxValue.value + " for the Z-Axis as minValue is inclusive and maxValue is inclusive."));
			}
			else if(!maxValue.IsReference && !minValue.IsReference && maxValue.value.z < minValue.value.z)
			{
				result.Add(ValidationResult.Error(this, "maxValue", "The Z-Axis maxValue cannot be less than the Z-Axis minValue"));
			}
			
			// A literal target has nowhere to receive the random value, so this is an error rather
			// than a warning.
			if(!targetValue.IsReference)
			{
				result.Add(ValidationResult.Error(this, "target", "Target must be a reference or nothing will happen."));
			}

			return result;
		}
	}
}
