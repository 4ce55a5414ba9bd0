/*
 * Closes the targeted UIWindows and waits for every close to finish. When the target type is None,
 * it asks the service to close all open windows except HUD ones.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace EldeVia.UI {
	[EldeVia.CAT.CATegory("Action/UI")]
	[EldeVia.CAT.CATDescription("Closes a UI Screen")]
	public class CloseUIScreenAction : EldeVia.CAT.CATYieldAction {
		[Tooltip("The window to close. If the target is set to none it will close all open screens besides the HUD.")]
		public EldeVia.CAT.CATarget window;

		protected override IEnumerator DoAction(EldeVia.CAT.CATContext context) {
			IUIService uiService = Conductor.GetConductor().GetLocalServiceByInterface<IUIService>();
			if (uiService == null) {
				yield break;
			}

			List<Deferred> dlist = new List<Deferred>();
			if (window.type != EldeVia.CAT.CATargetType.None) {
				window.WithTargets(context, obj => {
					UIWindow win = obj.GetComponent<UIWindow>();
					// Targets without a UIWindow are skipped.
					if (win == null) {
						return;
					}
					dlist.Add(uiService.CloseUIElement(win, context));
				});
			} else {
				dlist.Add(uiService.CloseAllScreens(context));
			}
			// The action completes only after all the gathered closes complete.
			yield return Deferred.GatherResults(dlist);
		}

		public override List<EldeVia.CAT.ValidationResult> Validate() {
			List<EldeVia.CAT.ValidationResult> results = base.Validate();
			results.AddRange(ValidateField("window"));

			return results;
		}
	}
}
