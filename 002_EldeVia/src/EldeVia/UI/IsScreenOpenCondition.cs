/*
 * Condition that holds when a window with the given name is registered as open in the UI service.
 * The check is synchronous, so the returned Deferred is already succeeded.
 */
using UnityEngine;
using System.Collections.Generic;

namespace EldeVia.UI {
	[EldeVia.CAT.CATegory("Condition/UI")]
	public class IsScreenOpenCondition : EldeVia.CAT.CATCondition {
		[Tooltip("The name of the Screen to check if it's open.")]
		public EldeVia.CAT.Values.StringValue screenName;

		
		protected override Deferred DoCheck(EldeVia.CAT.CATContext context, List<GameObject> newTargets) {
			IUIService uiService = Conductor.GetConductor().GetLocalServiceByInterface<IUIService>();
			// Without a UI service the screen counts as not open.
			if (uiService == null) {
				return Deferred.Succeed(false);
			}
			// The name must equal the service's key for the window, which is the name of the
			// instantiated copy.
			return Deferred.Succeed(uiService.IsUIElementOpen(screenName.GetValue(context)));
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
