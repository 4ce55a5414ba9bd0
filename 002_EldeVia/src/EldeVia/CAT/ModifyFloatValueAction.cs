/*
 * Combines a source float with a modification amount by an arithmetic operator and writes the
 * result into a target value. Run snapshots the target, computes the result and writes it. With
 * revertOnStop off, it stops itself immediately. Otherwise it stays running, and Stop later
 * restores the snapshot into the saved context.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
	[CATegory("Action/Values")]
	[CATDescription("Modifies a Float based on a specified amount and sets the modified Float to the target.",
		new string[] { "sourceValue: The source Float to modify. The source will not actually be modified unless the source is also the target.",
						 "operation: What modification to perform on the source.",
						 "modificationAmount: How much the source should be modified by.",
						 "targetValue: Where to set the result of the modification.",
						 "revertOnStop: When this Action stops, should the previous value be reset to the target?" })]
	public class ModifyFloatValueAction : CATAction
	{
		[Tooltip("The source Float to modify. The source will not actually be modified unless the source is also the target.")]
		[FormerlySerializedAs("source")]
		public FloatValue sourceValue;

		[Tooltip("What modification to perform on the source.")]
		public CAT.Values.Operator operation;

		[Tooltip("How much the source should be modified by.")]
		public FloatValue modificationAmount;

		[Tooltip("Where to set the result of the modification.")]
		[FormerlySerializedAs("target")]
		public FloatValue targetValue;

		[Tooltip("When this Action stops, should the previous value be reset to the target?")]
		public bool revertOnStop;

		private float originalValue;
		private CATContext originalContext;

		public override bool IsContinuous
		{
			get { return revertOnStop; }
		}

		public override bool IsInstant
		{
			get { return !revertOnStop; }
		}

		public override Deferred Run(CATContext context)
		{
			// Re-running while active leaves the snapshot from the first run intact.
			if (IsRunning)
			{
				return base.Run(context);
			}

			Deferred deferred = base.Run(context);

			// The snapshot comes before the write, so a source that is also the target is read
			// unmodified.
			originalValue = targetValue.GetValue(context);

			float result = sourceValue.GetValue(context);
			// value starts as the amount and each case overwrites it; the source is the left
			// operand, e.g. Subtract gives source minus amount.
			float value = modificationAmount.GetValue(context);

			switch (operation)
			{
				case Values.Operator.Add:
					value += result;
					break;

				// Float division: an amount of 0 gives infinity or NaN rather than throwing.
				case Values.Operator.Divide:
					value = result / value;
					break;

				// The C# remainder keeps the source's sign: -7 % 3 is -1, while Floordiv of the
				// same inputs gives -3.
				case Values.Operator.Divmod:
					value = result % value;
					break;

				// The result is truncated toward zero through int: 2 to the 0.5 gives 1, and -2.5
				// cubed (-15.625) gives -15.
				case Values.Operator.Exponent:
					value = (int)Math.Pow(result, value);
					break;

				case Values.Operator.Floordiv:
					value = (int)Math.Floor((double)result / (double)value);
					break;

				case Values.Operator.Multiply:
					value *= result;
					break;

				// Uses only the source and ignores the amount; 0 gives negative infinity and
				// negatives give NaN.
				case Values.Operator.Log10:
					value = (float)Math.Log10(result);
					break;

				case Values.Operator.Subtract:
					value = result - value;
					break;
			}

			targetValue.SetValue(context, value);

			// Instant mode ends here; revert mode keeps the context for Stop.
			if (!revertOnStop)
			{
				Stop();
			}
			else
			{
				originalContext = context;
			}

			return deferred;
		}

		public override bool Stop()
		{
			// A second Stop returns false and does not restore again.
			if (!IsRunning)
			{
				return false;
			}

			if (revertOnStop)
			{
				targetValue.SetValue(originalContext, originalValue);
				originalContext = null;
			}

			return base.Stop();
		}

		public override List<ValidationResult> Validate()
		{
			List<ValidationResult> results = base.Validate();

			results.AddRange(ValidateField("sourceValue"));
			results.AddRange(ValidateField("modificationAmount"));
			results.AddRange(ValidateField("targetValue"));

			// A non-reference target adds a warning entry to the results.
			if (!targetValue.IsReference)
			{
				results.Add(ValidationResult.Warning(this, "target", "Target must be a reference, nothing will happen."));
			}

			return results;
		}
	}
}
