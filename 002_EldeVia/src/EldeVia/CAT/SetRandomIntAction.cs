using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace EldeVia.CAT
{
	/// <summary>
	/// Generates a random int and sets it to the targeted value.
	/// </summary>
	[CATegory("Action/Random")]
	[CATDescription("Generates a random int and sets it to the targeted value.",
					"target: The value to set the random int to.",
					"minValue: The smallest int that the random number should be. This number is " +
					"inclusive, meaning only numbers equal to or greater than the value will be " +
					"generated.",
					"maxValue: The largest int that the random number should be. This number is " +
					"exclusive, meaning only numbers less than the value will be generated.",
					"revertOnStop: Saves the target value and resets it to the target if the Action " +
					"stops."
					)]
	public class SetRandomIntAction : CATAction
	{
		/// <value>The value to set the random int to.</value>
		[Tooltip("The value to set the random int to.")]
		[FormerlySerializedAs("target")]
		public Values.IntegerValue targetValue = new Values.IntegerValue(CATargetType.Owner);
		/// <value>The smallest int that the random number should be. This number is inclusive, meaning only numbers equal to or greater than the value will be generated.</value>
		[Tooltip("The smallest int that the random number should be. This number is inclusive, meaning only numbers equal to or greater than the value will be generated.")]
		public Values.IntegerValue minValue;
		/// <value>The largest int that the random number should be. This number is exclusive, meaning only numbers less than the value will be generated.</value>
		[Tooltip("The largest int that the random number should be. This number is exclusive, meaning only numbers less than the value will be generated.")]
		public Values.IntegerValue maxValue = new Values.IntegerValue(10);
		/// <value>Saves the target value and resets it to the target if the Action stops.</value>
		[Tooltip("Saves the target value and resets it to the target if the Action stops.")]
		public bool revertOnStop;

		private CATContext originalContext;
		private int originalValue;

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

		/// <summary>
		/// Same run and revert flow as the float action, but with an int range whose maximum is
		/// excluded.
		/// </summary>
		public override Deferred Run(CATContext context)
		{
			if (IsRunning)
			{
				return base.Run(context);
			}

			Deferred deferred = base.Run(context);
			this.originalValue = targetValue.GetValue(context);
			// The int overload of Random.Range excludes max, so min 0 and max 10 gives 0 to 9.
			int randomValue = Random.Range(minValue.GetValue(context), maxValue.GetValue(context));
			targetValue.SetValue(context, randomValue);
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

			// max equal to min plus one leaves a single possible result: min 3 and max 4 always
			// gives 3.
			if(!maxValue.IsReference && !minValue.IsReference && maxValue.value - 1 == minValue.value)
			{
				result.Add(ValidationResult.Warning(this, "maxValue", "This will generate the number " + minValue.value + " as minValue is inclusive and maxValue is exclusive."));
				result.Add(ValidationResult.Warning(this, "minValue", "This will generate the number " + minValue.value + " as minValue is inclusive and maxValue is exclusive."));
			}
			else if(!maxValue.IsReference && !minValue.IsReference && maxValue.value <= minValue.value)
			{
				result.Add(ValidationResult.Error(this, "maxValue", "maxValue cannot be less than or equal to minValue."));
			}
			
			if(!targetValue.IsReference)
			{
				result.Add(ValidationResult.Error(this, "target", "Target must be a reference or nothing will happen."));
			}

			return result;
		}
	}
}
