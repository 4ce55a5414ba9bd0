/*
 * Computes a new Color from a source Color and either a second Color or a percentage, then writes
 * it into a target value. Run snapshots the target first, reads both inputs, picks the formula by
 * the chosen operator and stores the result. With revertOnStop off, the action is instant and
 * stops itself inside Run. With it on, the action is continuous: it keeps running, remembers the
 * context, and Stop writes the snapshot back into that same context.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
	[CATegory("Action/Values")]
	[CATDescription("Modifies a Color based on a specified amount and sets the modified Color to the target.",
		new string[] { "sourceValue: The source Color to modify. The source will not actually be modified unless the source is also the target.",
						 "operation: What modification to perform on the source.",
						 "modificationAmount: How much the source should be modified by.",
						 "targetValue: Where to set the result of the modification.",
						 "revertOnStop: When this Action stops, should the previous value be reset to the target?" })]
	public class ModifyColorValueAction : CATAction
	{
		[Tooltip("The source Color to modify. The source will not actually be modified unless the source is also the target.")]
		[FormerlySerializedAs("source")]
		public ColorValue sourceValue;

		[Tooltip("What modification to perform on the source.")]
		public ColorOperator operation;

		[Tooltip("How much the source should be modified by if the operation requires another color. Used by Add, Subtact, Multiply, Divide, and Average.")]
		public ColorValue modificationAmount;

		[Tooltip("How much the source should be modified by if the operation requires a percentage. Used by Darken and Lighten.")]
		public FloatValue modificationPercentage;

		[Tooltip("Where to set the result of the modification.")]
		[FormerlySerializedAs("target")]
		public ColorValue targetValue;

		[Tooltip("When this Action stops, should the previous value be reset to the target?")]
		public bool revertOnStop;

		// Target value captured at the start of Run; Stop writes it back when revertOnStop is set.
		private Color originalValue;
		// Context of the continuous run, kept so Stop restores into the same place; cleared once
		// the revert is done.
		private CATContext originalContext;

		// The two flags are always opposite, so revertOnStop alone decides whether the action
		// lingers until Stop or finishes within Run.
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
			// A repeat call while still running only defers to the base, so the snapshot and
			// target are left alone and a later revert still restores the value from before the
			// first run.
			if (IsRunning)
			{
				return base.Run(context);
			}

			Deferred deferred = base.Run(context);

			// Snapshot taken before the write; if source and target are the same value, the source
			// read below still sees the unmodified color.
			originalValue = targetValue.GetValue(context);

			Color sourceColor = sourceValue.GetValue(context);
			Color modAmount = modificationAmount.GetValue(context);

			switch (operation)
			{
				// The three-argument constructor sets alpha to 1, so Add, Divide, Multiply,
				// Subtract and Average all drop the source alpha. Channels are not clamped: 0.8 +
				// 0.5 gives 1.3.
				case ColorOperator.Add:
					sourceColor = new Color(sourceColor.r + modAmount.r, sourceColor.g + modAmount.g, sourceColor.b + modAmount.b);
					break;

				// A zero channel in the amount gives infinity or NaN for that channel, e.g. 0.5 /
				// 0 is infinity.
				case ColorOperator.Divide:
					sourceColor = new Color(sourceColor.r / modAmount.r, sourceColor.g / modAmount.g, sourceColor.b / modAmount.b);
					break;

				case ColorOperator.Multiply:
					sourceColor = new Color(sourceColor.r * modAmount.r, sourceColor.g * modAmount.g, sourceColor.b * modAmount.b);
					break;

				case ColorOperator.Subtract:
					sourceColor = new Color(sourceColor.r - modAmount.r, sourceColor.g - modAmount.g, sourceColor.b - modAmount.b);
					break;

				// Per-channel midpoint, e.g. r of 0.2 and 0.6 gives 0.4.
				case ColorOperator.Average:
					sourceColor = new Color((sourceColor.r + modAmount.r) / 2.0f, (sourceColor.g + modAmount.g) / 2.0f, (sourceColor.b + modAmount.b) / 2.0f);
					break;

				case ColorOperator.Invert:
					float h, s, v;
					Color.RGBToHSV(sourceColor, out h, out s, out v);

					// Rotates the hue half a turn with wraparound: red at 0 becomes cyan at 0.5,
					// and 0.8 becomes 0.3. Saturation and value are kept, so greys (saturation 0)
					// come back unchanged, and HSVToRGB returns alpha 1.
					h = (h + 0.5f) %1;

					sourceColor = Color.HSVToRGB(h, s, v);
					break;

				case ColorOperator.Darken:
					// The percentage becomes the 0..1 blend factor, which Color.Lerp clamps; 25 on
					// (0.8, 0.4, 0) gives (0.6, 0.3, 0). Alpha also blends toward black's alpha of
					// 1.
					sourceColor = Color.Lerp(sourceColor, Color.black, modificationPercentage.GetValue(context) / 100.0f);
					break;

				case ColorOperator.Lighten:
					// Same blend toward white: 50 on (0.2, 0.2, 0.2) gives (0.6, 0.6, 0.6).
					sourceColor = Color.Lerp(sourceColor, Color.white, modificationPercentage.GetValue(context) / 100.0f);
					break;

				case ColorOperator.Transparent:
					Color output = new Color(sourceColor.r, sourceColor.g, sourceColor.b, sourceColor.a);
					float transparency = modificationPercentage.GetValue(context);

					// Removes the percentage from alpha, e.g. 20 on alpha 0.5
					// gives 0.3; the result is not clamped.
					output.a = output.a - transparency / 100.0f;

					sourceColor = output;
					break;

				case ColorOperator.Opaque:
					output = new Color(sourceColor.r, sourceColor.g, sourceColor.b, sourceColor.a);
					transparency = modificationPercentage.GetValue(context);

					// Adds the percentage to alpha, e.g. 50 adds 0.5 to alpha; the result is not
					// clamped.
					output.a = (transparency / 100.0f) + output.a;

					sourceColor = output;
					break;
			}

			// Any operator value not matched above writes the source color through unchanged.
			targetValue.SetValue(context, sourceColor);

			// Instant mode finishes inside Run via Stop; revert mode keeps running and saves the
			// context for the later restore.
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
			// Returns false when nothing is running, so a second Stop neither reverts again nor
			// reaches the base.
			if (!IsRunning)
			{
				return false;
			}

			if (revertOnStop)
			{
				// Restores into the saved context, not whatever context is current at Stop time.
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

			// A non-reference target only adds a warning entry; the field checks above still run
			// either way.
			if (!targetValue.IsReference)
			{
				results.Add(ValidationResult.Warning(this, "target", "Target must be a reference, nothing will happen."));
			}

			return results;
		}
	}
}
