/*
 * Opens one window prefab through the UI service and waits for its open to complete. The window's
 * context is a copy of the caller's, with its owner replaced by the first binding target when that
 * resolves. Its mount point is the first parent target or, failing that, the service's default.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace EldeVia.UI {
	[EldeVia.CAT.CATegory("Action/UI")]
	[EldeVia.CAT.CATDescription("Opens a UI Screen")]
	public class OpenUIScreenAction : EldeVia.CAT.CATYieldAction {
		[Tooltip("The window to open.")]
		public UIWindow window;
		public EldeVia.CAT.CATarget parent = new EldeVia.CAT.CATarget(EldeVia.CAT.CATargetType.None);
		public EldeVia.CAT.CATarget bindingTarget = new EldeVia.CAT.CATarget(EldeVia.CAT.CATargetType.None);

		protected override IEnumerator DoAction(EldeVia.CAT.CATContext context) {
			IUIService uiService = Conductor.GetConductor().GetLocalServiceByInterface<IUIService>();
			if (uiService == null) {
				yield break;
			}

			EldeVia.CAT.CATContext newContext = new EldeVia.CAT.CATContext(context);
			GameObject par = parent.First(context);
			Transform tra = null;
			if(par != null) {
				tra = par.transform;
			}

			// Only the first resolved binding object is used. With None, the copy keeps the
			// caller's owner.
			GameObject newOwner = bindingTarget.First(context);
			if (newOwner != null) {
				newContext.owner = newOwner;
			}
			yield return uiService.OpenUIElement(window, newContext, tra);
		}

		public override List<EldeVia.CAT.ValidationResult> Validate() {
			List<EldeVia.CAT.ValidationResult> results = base.Validate();
			results.AddRange(ValidateField("window"));

			// Opening needs a prefab, so an unset window is an error.
			if (window == null) {
				results.Add(EldeVia.CAT.ValidationResult.Error(this, "window", "Window must not be none."));
			}

			return results;
		}
	}
}
