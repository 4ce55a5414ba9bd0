/*
 * Removes from the scene every GameObject that the target resolves to in the running context, and
 * reports a validation warning when the target type is None.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EldeVia.CAT
{
	[CATegory("Action/Objects")]
	[CATDescription(
		"Completely removes a GameObject from the scene.",
		"target: The object(s) to be destroyed.")]
	public class DestroyObjectAction : CATInstantAction
	{
		[Tooltip("The object(s) to be destroyed.")]
		public CATarget target;

		public override bool IsInstant { get { return false; } }

		protected override void DoAction(CATContext context)
		{
			target.WithTargets(context,
				obj =>
				{
					// Destroy delays removal until the end of the current frame, so the object
					// still exists for the rest of this call.
					Destroy(obj);
				});
		}

		public override List<ValidationResult> Validate()
		{
			var list = base.Validate();

			list.AddRange(ValidateField("target", target));

			if (target.type == CATargetType.None)
			{
				list.Add(ValidationResult.Warning(this, "target", "No target is specified, so nothing will happen."));
			}

			return list;
		}
	}
}
