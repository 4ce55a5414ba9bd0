/*
 * Sets the isOn state of each targeted Toggle to whether the game is currently full screen.
 */
using System;
using UnityEngine.UI;
using UnityEngine;

namespace EldeVia.CAT {
	[CATegory("Action/UI")]
	public class SetToggleValueWithCurrentFullScreenAction : CATAction {
		public CATarget target;

		public override Deferred Run(CATContext context) {
			// A repeat call while running only delegates to the base, so the toggles are not set
			// again.
			if (IsRunning) {
				return base.Run(context);
			}
			Deferred result = base.Run(context);

			target.WithTargets(context, obj => {
				Toggle theToggle = obj.GetComponent<Toggle>();
				// Targets without a Toggle are skipped.
				if (theToggle == null) {
					return;
				}
				theToggle.isOn = Screen.fullScreen;
			});

			return result;
		}
	}
}
