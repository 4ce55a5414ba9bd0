/*
 * Builds a new string from a source string by one of several text operations and writes it into a
 * target value. Run delegates the work to DoOperation, which snapshots the target, reads the
 * source, modification and search text, and writes the result. With revertOnStop off, Run stops
 * immediately. Otherwise the action stays running, and Stop writes the snapshot back into the
 * saved context.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
	[CATegory("Action/Values")]
	[CATDescription("Modifies a String based on a specified operation and sets the modified String to the target.",
		new string[] { "sourceValue: The source String to modify. The source will not actually be modified unless the source is also the target.",
						 "operation: What modification to perform on the source.",
						 "modification: What to modify the source with.",
						 "toReplace: If using the Replace operation, the targeted characters in the source to replace with the modification.",
						 "targetValue: Where to set the result of the modification.",
						 "revertOnStop: When this Action stops, should the previous value be reset to the target?"})]
	public class ModifyStringValueAction : CATAction
	{
		[Tooltip("The source String to modify. The source will not actually be modified unless the source is also the target.")]
		[FormerlySerializedAs("source")]
		public StringValue sourceValue;

		[Tooltip("What modification to perform on the source.")]
		public StringOperation operation;

		[Tooltip("What to modify the source with.")]
		public StringValue modification;

		[Tooltip("If using the Replace operation, the targeted characters in the source to replace with the modification.")]
		public StringValue toReplace;

		[Tooltip("Where to set the result of the modification.")]
		[FormerlySerializedAs("target")]
		public StringValue targetValue;

		[Tooltip("When this Action stops, should the previous value be reset to the target?")]
		public bool revertOnStop;

		private string originalValue;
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
			// A repeat Run while active does not redo the operation or overwrite the snapshot.
			if (IsRunning)
			{
				return base.Run(context);
			}

			Deferred deferred = base.Run(context);

			// The snapshot and write both happen here, before the decision to stop or keep
			// running.
			DoOperation(context);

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

		private void DoOperation(CATContext context)
		{
			// Captured before any write, so a source that is also the target is read unchanged.
			originalValue = targetValue.GetValue(context);

			string source = sourceValue.GetValue(context);
			string modification = this.modification.GetValue(context);
			// All three inputs are read whatever the operation, e.g. toReplace is fetched even for
			// Append.
			string toReplace = this.toReplace.GetValue(context);

			switch (operation)
			{
				case StringOperation.Append:
					// Concatenation treats a null part as empty, so a null modification just
					// yields the source.
					targetValue.SetValue(context, source + modification);
					break;

				case StringOperation.Prepend:
					// Same result as modification + source: "world" with "hello " gives "hello
					// world".
					targetValue.SetValue(context, source.Insert(0, modification));
					break;

				case StringOperation.Clear:
					// Ignores every input and writes the empty string.
					targetValue.SetValue(context, string.Empty);
					break;

				case StringOperation.Replace:
					// Every occurrence is replaced: "a-b-c" with "-" and "+" gives "a+b+c".
					// string.Replace throws for a null or empty toReplace.
					targetValue.SetValue(context, source.Replace(toReplace, modification));
					break;

				case StringOperation.ToLowerCase:
					// Case changes follow the current culture's rules.
					targetValue.SetValue(context, source.ToLower());
					break;

				case StringOperation.ToUpperCase:
					targetValue.SetValue(context, source.ToUpper());
					break;

				case StringOperation.Swap:
					// Writes the modification as-is, ignoring the source.
					targetValue.SetValue(context, modification);
					break;
			}
		}

		public override bool Stop()
		{
			// Returns false when idle, so repeated Stop calls restore only once.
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

			// Validates the Replace-only toReplace field even when another operation is chosen.
			results.AddRange(ValidateField("sourceValue"));
			results.AddRange(ValidateField("modification"));
			results.AddRange(ValidateField("toReplace"));
			results.AddRange(ValidateField("targetValue"));

			if (!targetValue.IsReference)
			{
				results.Add(ValidationResult.Warning(this, "target", "Target must be a reference, nothing will happen."));
			}

			return results;
		}
	}
}
