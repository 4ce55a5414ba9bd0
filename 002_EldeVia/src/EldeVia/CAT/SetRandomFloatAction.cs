using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace EldeVia.CAT
{
	/// <summary>
	/// Generates a random float and sets it to the targeted value.
	/// </summary>
	[CATegory("Action/Random")]
	[CATDescription("Generates a random float and sets it to the targeted value.",
					"target: The value to set the random float to.",
					"minValue: The smallest float that the random number should be. This number is " +
					"inclusive, meaning only numbers equal to or greater than the value will be " +
					"generated.",
					"maxValue: The largest float that the random number should be. This number is " +
					"inclusive, meaning only numbers less than or equal to the value will be generated.",
					"revertOnStop: Saves the target value and resets it to the target if the Action " +
					"stops."
					)]
	public class SetRandomFloatAction : CATAction
	{
		/// <value>The value to set the random float to.</value>
		[Tooltip("The value to set the random float to.")]
		[FormerlySerializedAs("target")]
		public Values.FloatValue targetValue = new Values.FloatValue(CATargetType.Owner);
		/// <value>The smallest float that the random number should be. This number is inclusive, meaning only numbers equal to or greater than the value will be generated.</value>
		[Tooltip("The smallest float that the random number should be. This number is inclusive, meaning only numbers equal to or greater than the value will be generated.")]
		public Values.FloatValue minValue;
		/// <value>The largest float that the random number should be. This number is inclusive, meaning only numbers less than or equal to the value will be generated.</value>
		[Tooltip("The largest float that the random number should be. This number is inclusive, meaning only numbers less than or equal to the value will be generated.")]
		public Values.FloatValue maxValue = new Values.FloatValue(1);
		/// <value>Saves the target value and resets it to the target if the Action stops.</value>
		[Tooltip("Saves the target value and resets it to the target if the Action stops.")]
		public bool revertOnStop;

		/// <summary>
		/// Held only while revertOnStop is set, so Stop can write the saved value back through the
		/// same context that Run read it from.
		/// </summary>
		private CATContext originalContext;
		private float originalValue;

		/// <summary>
		/// An action that reverts stays running until stopped; otherwise it finishes within Run.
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
			// A second Run while running goes straight to the base class, so the first saved value
			// is kept and no new number is rolled.
			if (IsRunning)
			{
				return base.Run(context);
			}

			Deferred deferred = base.Run(context);
			// The old value is captured before the write so a revert restores what was there
			// before this run.
			this.originalValue = targetValue.GetValue(context);
			// Unity's float Random.Range includes both ends, so min 2 and max 5 can yield exactly
			// 5.0; equal bounds always yield that one number.
			float randomValue = Random.Range(minValue.GetValue(context), maxValue.GetValue(context));
			targetValue.SetValue(context, randomValue);
			// Without revert the action stops at once, making it instant.
			if (!revertOnStop)
			{
				Stop();
			}
			else
			{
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

			// The saved value is written back before base.Stop so the target is restored while the
			// action still counts as running.
			if (revertOnStop)
			{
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

			// Checks run only when both bounds are literal values, since referenced values are
			// known only at run time.
			if(!maxValue.IsReference && !minValue.IsReference && maxValue.value == minValue.value)
			{
				result.Add(ValidationResult.Warning(this, "maxValue", "This will generate the number " + maxValue.value + " as minValue is inclusive and maxValue is inclusive."));
				result.Add(ValidationResult.Warning(this, "minValue", "This will generate the number " + maxValue.value + " as minValue is inclusive and maxValue is inclusive."));
			}
			else if(!maxValue.IsReference && !minValue.IsReference && maxValue.value < minValue.value)
			{
				result.Add(ValidationResult.Error(this, "maxValue", "maxValue cannot be less than minValue."));
			}
			
			// A literal target has nowhere to store the result.
			if(!targetValue.IsReference)
			{
				result.Add(ValidationResult.Error(this, "target", "Target must be a reference or nothing will happen."));
			}

			return result;
		}
	}
}
