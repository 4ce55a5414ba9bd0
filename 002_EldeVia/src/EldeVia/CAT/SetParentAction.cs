/*
 * Moves each targeted object under the first object of the parent target and, with revertOnStop,
 * puts the objects back under their earlier parents when stopped. Run fills two parallel lists of
 * objects and their previous parents, and Stop walks them by index.
 */
using System.Collections.Generic;
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.CAT
{
	[CATegory("Action/Objects")]
	[CATDescription(
		"Sets the target(s) to be parented to the specified parent target.",
		"target: The object(s) to change the parent of.",
		"parent: The new parent.")]
	public class SetParentAction : CATAction
	{
		[Tooltip("The object(s) to change the parent of.")]
		public CATarget target;
		[Tooltip("The new parent.")]
		public CATarget parent;

		List<Transform> originalParents;
		List<GameObject> originalTargets;
		public bool revertOnStop;

		public override bool IsContinuous { get { return revertOnStop; } }
		public override bool IsInstant { get { return !revertOnStop; } }

		public override Deferred Run(CATContext context)
		{
			if (IsRunning) return base.Run(context);
			Deferred currentRun = base.Run(context);

			originalTargets = new List<GameObject>();
			originalParents = new List<Transform>();

			// Only the first object the parent target resolves to is used; if there is none, the
			// error below is logged and nothing moves.
			GameObject parentObject = parent.First(context);
			Transform parentTransform = parentObject != null ? parentObject.transform : null;
			if (parentTransform == null)
			{
				Debug.LogError("Parent target is null.", this);
				// When there is no parent, nothing is reparented; the action stays running with
				// empty lists only if revertOnStop is on.
				if (!revertOnStop) Stop();
				return currentRun;
			}

			target.WithTargets(context,
				obj =>
				{
					originalTargets.Add(obj);
					// The previous parent may be null for a root object, and reverting then makes
					// it a root again.
					originalParents.Add(obj.transform.parent);
					// SetParent with one argument keeps the world position, so the object stays
					// where it is and only its place in the hierarchy changes.
					obj.transform.SetParent(parent.First(context).transform);
				});

			if (!revertOnStop) Stop();

			return currentRun;
		}

		public override bool Stop()
		{
			if (!IsRunning) return false;

			if (revertOnStop)
			{
				for (int i = 0; i < originalParents.Count; i++)
				{
					GameObject obj = originalTargets[i];
					Transform original = originalParents[i];

					// Objects that are inactive in the hierarchy are left under their new parent
					// with a warning, and the loop goes on with the rest.
					if (!obj.activeInHierarchy)
					{
						Debug.LogWarning(obj.name + " is inactive, unable to revert back to original parent.");
						continue;
					}

					obj.transform.SetParent(original);
				}
			}

			return base.Stop();
		}

		public override List<ValidationResult> Validate()
		{
			var list = base.Validate();

			list.AddRange(ValidateField("target"));
			list.AddRange(ValidateField("parent"));

			if (target.type == CATargetType.None)
			{
				list.Add(ValidationResult.Warning(this, "target", "No targets are specified, nothing will happen."));
			}

			if (parent.type == CATargetType.None)
			{
				list.Add(ValidationResult.Error(this, "targets", "A parent target is required."));
			}

			return list;
		}
	}
}
