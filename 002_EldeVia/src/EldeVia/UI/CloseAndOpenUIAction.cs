/*
 * Closes every UIWindow found among the close targets and waits until all those closes finish,
 * then opens one window prefab through the UI service. The opened window gets a copy of the
 * context, whose owner can be replaced by the binding target. It is mounted under the parent
 * target when one resolves. Without a UI service the action ends at once and does nothing.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace EldeVia.UI {
	[EldeVia.CAT.CATegory("Action/UI")]
	[EldeVia.CAT.CATDescription("Closes a UI Screen, and after the close transition is completed, another screen is opened.")]
	public class CloseAndOpenUIAction : EldeVia.CAT.CATYieldAction {
		[Tooltip("The Screen to close.")]
		public EldeVia.CAT.CATarget windowToClose;
		[Tooltip("The Screen to open after screenName is closed.")]
		public UIWindow windowToOpen;
		public EldeVia.CAT.CATarget parent = new EldeVia.CAT.CATarget(EldeVia.CAT.CATargetType.None);
		public EldeVia.CAT.CATarget bindingTarget = new EldeVia.CAT.CATarget(EldeVia.CAT.CATargetType.None);

		protected override IEnumerator DoAction(EldeVia.CAT.CATContext context) {
			IUIService uiService = Conductor.GetConductor().GetLocalServiceByInterface<IUIService>();
			if (uiService == null) {
				yield break;
			}

			List<Deferred> dlist = new List<Deferred>();
			windowToClose.WithTargets(context, obj => {
				UIWindow win = obj.GetComponent<UIWindow>();
				if (win == null) {
					return;
				}
				dlist.Add(uiService.CloseUIElement(win, context));
			});
			// With no matching targets the list is empty, and the open follows straight away.
			yield return Deferred.GatherResults(dlist);

			// A copy, so replacing the owner does not change the caller's context.
			EldeVia.CAT.CATContext newContext = new EldeVia.CAT.CATContext(context);
			GameObject par = parent.First(context);
			Transform tra = null;
			// A parent of None resolves to no object, which leaves tra null so the service picks
			// its own mount point.
			if(par != null) {
				tra = par.transform;
			}

			GameObject newOwner = bindingTarget.First(context);
			if (newOwner != null) {
				newContext.owner = newOwner;
			}
			yield return uiService.OpenUIElement(windowToOpen, newContext, tra);
		}

		public override List<EldeVia.CAT.ValidationResult> Validate() {
			List<EldeVia.CAT.ValidationResult> results = base.Validate();
			results.AddRange(ValidateField("windowToClose"));
			results.AddRange(ValidateField("parent"));
			results.AddRange(ValidateField("bindingTarget"));

			// A None close target is allowed but only warned about.
			if (windowToClose.type == EldeVia.CAT.CATargetType.None) {
				results.Add(EldeVia.CAT.ValidationResult.Warning(this, "windowToClose", "Window to close is None, so nothing will close."));
			}

			if (windowToOpen == null) {
				results.Add(EldeVia.CAT.ValidationResult.Error(this, "windowToOpen", "Must set the window to open!"));
			}

			return results;
		}
	}
}
