/*
 * Sets the active flag of each targeted GameObject and, with revertOnStop, restores the earlier
 * flags when stopped. Run records every object and its activeSelf in two parallel lists before
 * changing it, and Stop walks those lists by index.
 */
using System.Collections.Generic;
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.CAT
{
	[CATegory("Action/Objects")]
	[CATDescription(
		"Sets a GameObject's Active state.",
		"target: The GameObject to set the Active state of.",
		"isEnabled: Should the GameObject be set Active or Inactive?",
		"revertOnStop: Should the previous value be reset to the Target when this Action stops?")]
	public class SetEnabledAction : CATAction
	{
		[Tooltip("The GameObject to set the Active state of.")]
		public CATarget target;
		[Tooltip("Should the GameObject be set Active or Inactive?")]
		public BoolValue isEnabled;
		[Tooltip("Should the previous value be reset to the Target when this Action stops?")]
		public bool revertOnStop;

		/// <summary>
		/// Index i of originalValues belongs to index i of originalTargets; an object targeted
		/// twice is recorded twice.
		/// </summary>
		List<bool> originalValues;
		List<GameObject> originalTargets;

		public override bool IsContinuous { get { return revertOnStop; } }
		public override bool IsInstant { get { return !revertOnStop; } }

		public override Deferred Run(CATContext context)
		{
			if (IsRunning) return base.Run(context);
			// base.Run is called before any object changes, so the action already counts as
			// running when Stop is called at the end.
			Deferred currentRun = base.Run(context);

			originalValues = new List<bool>();
			originalTargets = new List<GameObject>();
			target.WithTargets(context,
				obj =>
				{
					originalTargets.Add(obj);
					// activeSelf is the object's own flag, not whether its parents are active, so
					// restoring it leaves the hierarchy above unchanged.
					originalValues.Add(obj.activeSelf);
					obj.SetActive(isEnabled.GetValue(context));
				});

			if (!revertOnStop) Stop();

			return currentRun;
		}

		public override bool Stop()
		{
			if (!IsRunning) return false;

			if (revertOnStop)
			{
				for (int i = 0; i < originalTargets.Count; i++)
				{
					originalTargets[i].SetActive(originalValues[i]);
				}
			}

			return base.Stop();
		}

		public override List<ValidationResult> Validate()
		{
			var list = base.Validate();

			list.AddRange(ValidateField("target"));
			list.AddRange(ValidateField("isEnabled"));

			if (target.type == CATargetType.None)
			{
				list.Add(ValidationResult.Warning(this, "target", "No Target is specificed, so nothing will happen."));
			}

			return list;
		}
	}
}
