/*
 * Combines a source Vector3 with a modification Vector3 axis by axis and writes the result into a
 * target value. Run snapshots the target, computes the result and writes it. With revertOnStop
 * off, the action stops inside Run. With it on, the action keeps running, and Stop writes the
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
	[CATDescription("Modifies a Vector3 based on a specified amount and sets the modified Vector3 to the target.",
		new string[] { "sourceValue: The source Vector3 to modify. The source will not actually be modified unless the source is also the target.",
						 "operation: What modification to perform on the source.",
						 "modificationAmount: How much the source should be modified by.",
						 "targetValue: Where to set the result of the modification.",
						 "revertOnStop: When this Action stops, should the previous value be reset to the target?" })]
	public class ModifyVector3ValueAction : CATAction
	{
		[Tooltip("The source Vector3 to modify. The source will not actually be modified unless the source is also the targetValue.")]
		[FormerlySerializedAs("source")]
		public Vector3Value sourceValue;

		[Tooltip("What modification to perform on the source.")]
		public CAT.Values.Operator operation;

		[Tooltip("How much the source should be modified by.")]
		public Vector3Value modificationAmount;

		[Tooltip("Where to set the result of the modification.")]
		[FormerlySerializedAs("target")]
		public Vector3Value targetValue;

		[Tooltip("When this Action stops, should the previous value be reset to the target?")]
		public bool revertOnStop;

		private Vector3 originalValue;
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
			if (IsRunning)
			{
				// A repeat Run while active leaves the snapshot and target untouched.
				return base.Run(context);
			}

			Deferred deferred = base.Run(context);

			// Taken before the write, so a source that is also the target is still read
			// unmodified.
			originalValue = targetValue.GetValue(context);

			Vector3 source = sourceValue.GetValue(context);
			// value starts as the amount; each case replaces it, with the source on the left.
			Vector3 value = modificationAmount.GetValue(context);

			switch (operation)
			{
				case CAT.Values.Operator.Add:
					// Addition is order-free, so amount + source is the same as source + amount.
					value += source;
					break;

				case CAT.Values.Operator.Divide:
					// Per-axis division; a zero amount component yields infinity or NaN on that
					// axis alone.
					value = new Vector3(source.x / value.x, source.y / value.y, source.z / value.z);
					break;

				case CAT.Values.Operator.Divmod:
					// Remainder per axis keeps the source's sign: (-7, 7, 5) % (3, 3, 5) is (-1,
					// 1, 0).
					value = new Vector3(source.x % value.x, source.y % value.y, source.z % value.z);
					break;

				case CAT.Values.Operator.Exponent:
					// Each axis is raised, then truncated via int: (2, 3, 4) to the (0.5, 2, 0)
					// gives (1, 9, 1).
					value = new Vector3((int)Math.Pow(source.x, value.x), (int)Math.Pow(source.y, value.y), (int)Math.Pow(source.z, value.z));
					break;

				case CAT.Values.Operator.Floordiv:
					// Floors each quotient: (-7, 7, 1) over (2, 2, 2) gives (-4, 3, 0).
					value = new Vector3((int)Math.Floor((double)source.x / (double)value.x), (int)Math.Floor((double)source.y / (double)value.y), (int)Math.Floor((double)source.z / (double)value.z));
					break;

				case CAT.Values.Operator.Multiply:
					// A component-wise product: (1, 2, 3) times (4, 5, 6) is (4, 10, 18).
					value = new Vector3(source.x * value.x, source.y * value.y, source.z * value.z);
					break;

				case CAT.Values.Operator.Subtract:
					// Source minus amount, the same order as the other modify actions.
					value = source - value;
					break;
			}

			targetValue.SetValue(context, value);

			// Instant mode finishes here; revert mode remembers the context for Stop.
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
			// Returns false when idle, so a restore happens at most once per run.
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
