/*
 * Condition that holds when no window with the given name is registered as open in the UI service.
 * The result is known at once, so the returned Deferred is already succeeded.
 */
using UnityEngine;
using System.Collections.Generic;

namespace EldeVia.UI {
	[EldeVia.CAT.CATegory("Condition/UI")]
	public class IsScreenCloseCondition : EldeVia.CAT.CATCondition {
		[Tooltip("The name of the Screen to check if it's close.")]
		public EldeVia.CAT.Values.StringValue screenName;
		
		protected override Deferred DoCheck(EldeVia.CAT.CATContext context, List<GameObject> newTargets) {
			IUIService uiService = Conductor.GetConductor().GetLocalServiceByInterface<IUIService>();
			// Without a UI service no window can be looked up, so the screen counts as closed.
			if (uiService == null) {
				return Deferred.Succeed(true);
			}
			return Deferred.Succeed(!uiService.IsUIElementOpen(screenName.GetValue(context)));
		}

		public override List<EldeVia.CAT.ValidationResult> Validate() {
			List<EldeVia.CAT.ValidationResult> results = base.Validate();
			results.AddRange(ValidateField("screenName"));

			// An empty name is an error only when the value has no reference target to supply it.
			if (screenName.referenceTarget.type == EldeVia.CAT.CATargetType.None && string.IsNullOrEmpty(screenName.value)) {
				results.Add(EldeVia.CAT.ValidationResult.Error(this, "screenName", "Screen Name must not be empty."));
			}

			return results;
		}
	}
}
