/*
 * Closes the UIWindow that encloses the context's owner and waits for that close to finish.
 * Without a UI service it does nothing.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace EldeVia.UI {
	[EldeVia.CAT.CATegory("Action/UI")]
	[EldeVia.CAT.CATDescription("Closes this UI Screen")]
	public class CloseThisUIScreenAction : EldeVia.CAT.CATYieldAction {
		protected override IEnumerator DoAction(EldeVia.CAT.CATContext context) {
			IUIService uiService = Conductor.GetConductor().GetLocalServiceByInterface<IUIService>();
			if (uiService == null) {
				yield break;
			}

			// GetComponentInParent checks the owner first, then its ancestors. With no window
			// above the owner, the action ends without closing anything.
			UIWindow win = context.owner.transform.GetComponentInParent<UIWindow>();
			if (win == null) {
				yield break;
			}

			yield return uiService.CloseUIElement(win, context);
		}

		public override List<EldeVia.CAT.ValidationResult> Validate() {
			List<EldeVia.CAT.ValidationResult> results = base.Validate();

			return results;
		}
	}
}
