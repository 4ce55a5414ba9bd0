/*
 * Writes objects taken from a target into a referenced value, either as a single GameObject or as
 * a GameObject list, depending on what the value currently holds. Run snapshots both the single
 * and list forms, then writes. It then either stops at once or, with revertOnStop, stays running
 * until Stop restores the snapshot into the saved context.
 */
using System.Collections.Generic;
using UnityEngine;

using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
	[CATegory("Action/Values")]
	[CATDescription("Sets a GameObject Value to a target.",
		new string[] { "value: The GameObject to set.",
			"target: The object to set the value on.",
			"revertOnStop: When the action stops, do you want to set the previous GameObject value back onto the target?"})]
	public class SetGameObjectValueFromTargetAction : CATAction
	{
		[Tooltip("The GameObject to set.")]
		public ValueReference value;

		[Tooltip("The object to set the value on.")]
		public CATarget target;

		[Tooltip("When the action stops, do you want to set the previous GameObject value back onto the target?")]
		public bool revertOnStop;

		private GameObject originalValue;
		private List<GameObject> originalListValue;
		private CATContext originalContext;

		public override bool IsContinuous
		{
			get { return revertOnStop; }
		}

		public override Deferred Run(CATContext context)
		{
			if (IsRunning)
			{
				return base.Run(context);
			}

			Deferred deferred = base.Run(context);

			originalValue = value.GetValue<GameObject>(context);
			// Both forms are captured because which one gets written is decided only afterwards.
			originalListValue = value.GetValue<List<GameObject>>(context);

			// A single-GameObject value or an empty one receives just the first target; anything
			// else receives the whole target list.
			if (value.GetValue(context) is CATValue<GameObject> || value.GetValue(context) == null)
			{
				value.SetValue(context, target.First(context));
			}
			else
			{
				value.SetValue(context, target.GetTargets(context));
			}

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
			if (!IsRunning)
			{
				return false;
			}

			if (revertOnStop)
			{
				// A list with any count other than one goes back as a list; a missing list or a
				// one-item list falls back to the single snapshot.
				if (originalListValue != null && originalListValue.Count != 1)
				{
					value.SetValue(originalContext, originalListValue);
				}
				else
				{
					value.SetValue(originalContext, originalValue);
				}

				// Clearing the snapshots drops the object references held between runs.
				originalValue = null;
				originalListValue = null;
				originalContext = null;
			}

			return base.Stop();
		}

		public override List<ValidationResult> Validate()
		{
			List<ValidationResult> results = base.Validate();

			results.AddRange(ValidateField("target"));
			results.AddRange(ValidateField("value"));

			return results;
		}
	}
}
