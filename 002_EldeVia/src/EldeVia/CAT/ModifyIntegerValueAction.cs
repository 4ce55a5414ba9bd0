/*
 * Combines a source integer with a modification amount by an arithmetic operator and writes the
 * result into a target value. Run snapshots the target, computes the result and writes it. With
 * revertOnStop off, it stops itself immediately. Otherwise it stays running until Stop writes the
 * snapshot back into the context saved during Run.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
	[CATegory("Action/Values")]
	[CATDescription("Modifies an Integer based on a specified amount and sets the modified Integer to the target.",
		new string[] { "sourceValue: The source Integer to modify. The source will not actually be modified unless the source is also the target.",
						 "operation: What modification to perform on the source.",
						 "modificationAmount: How much the source should be modified by.",
						 "targetValue: Where to set the result of the modification.",
						 "revertOnStop: When this Action stops, should the previous value be reset to the target?" })]
	public class ModifyIntegerValueAction : CATAction
	{
		[Tooltip("The source Integer to modify. The source will not actually be modified unless the source is also the target.")]
		[FormerlySerializedAs("source")]
		public IntegerValue sourceValue;

		[Tooltip("What modification to perform on the source.")]
		public CAT.Values.Operator operation;

		[Tooltip("How much the source should be modified by.")]
		public IntegerValue modificationAmount;

		[Tooltip("Where to set the result of the modification.")]
		[FormerlySerializedAs("target")]
		public IntegerValue targetValue;

		[Tooltip("When this Action stops, should the previous value be reset to the target?")]
		public bool revertOnStop;

		private int originalValue;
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
			// A repeat Run while active skips the snapshot, so a revert still restores the pre-run
			// value.
			if (IsRunning)
			{
				return base.Run(context);
			}

			Deferred deferred = base.Run(context);

			// Captured before the write, so a source that is also the target is read unchanged.
			originalValue = targetValue.GetValue(context);

			int result = sourceValue.GetValue(context);
			// value starts as the amount; each case replaces it, with the source as left operand.
			int value = modificationAmount.GetValue(context);

			switch (operation)
			{
				case Values.Operator.Add:
					value += result;
					break;

				// Integer division truncates toward zero, so -7 / 2 is -3, and an amount of 0
				// throws DivideByZeroException.
				case Values.Operator.Divide:
					value = result / value;
					break;

				// The remainder takes the source's sign: -7 % 2 is -1.
				case Values.Operator.Divmod:
					value = result % value;
					break;

				// Math.Pow works in double and the int cast truncates: 2 to the -1 is 0.5, which
				// becomes 0.
				case Values.Operator.Exponent:
					value = (int)Math.Pow(result, value);
					break;

				// Floors rather than truncates: -7 floordiv 2 gives -4, where Divide gives -3.
				case Values.Operator.Floordiv:
					value = (int)Math.Floor((double)result / (double)value);
					break;

				case Values.Operator.Multiply:
					value *= result;
					break;

				case Values.Operator.Subtract:
					value = result - value;
					break;
			}

			targetValue.SetValue(context, value);

			// Instant mode stops inside Run; revert mode remembers the context for Stop.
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
			// Stop on an idle action returns false without touching the target.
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

			// Adds a warning when the target is not a reference.
			if (!targetValue.IsReference)
			{
				results.Add(ValidationResult.Warning(this, "target", "Target must be a reference, nothing will happen."));
			}

			return results;
		}
	}
}
