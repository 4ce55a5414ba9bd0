/*
 * Quits the application through Application.Quit as an instant action; validation adds nothing to
 * the base checks.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace EldeVia.CAT {
	[CATegory("Action/Utility")]
	[CATDescription("Instantly quits the application.")]
	public class QuitGameAction : CATInstantAction {
		protected override void DoAction(CATContext context) {
			Application.Quit();
		}

		public override List<ValidationResult> Validate() {
			return base.Validate();
		}
	}
}
