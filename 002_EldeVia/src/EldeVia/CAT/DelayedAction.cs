/*
 * Waits for duration seconds, then runs all active child actions with the same context, and
 * finishes only when all of them have finished. The waiting and running happen in the DoAction
 * coroutine of the yield action base. Stop stops any child still running before stopping itself.
 */
using System.Collections;
using System.Collections.Generic;
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.CAT {
	[CATegory("Action/Utility")]
	[CATAllowSubObjects(typeof(CATAction))]
	[CATDescription("This action will run sub-actions after waiting a specified duration and will delay any sibling actions below it in a serial Action List",
		"duration: the duration in seconds to delay")]
	public class DelayedAction : CATYieldAction {
		[Tooltip("the duration in seconds to delay")]
		public FloatValue duration = new FloatValue(1.0f);

		public List<CATAction> Actions {
			get {
				List<CATAction> actions = new List<CATAction>();
				for (int i = 0; i < this.transform.childCount; ++i) {
					CATAction action = this.transform.GetChild(i).GetComponent<CATAction>();
					if (action == null)
						continue;
					if (!action.gameObject.activeSelf)
						continue;
					actions.Add(action);
				}
				return actions;
			}
		}

		protected override IEnumerator DoAction(CATContext context) {
			yield return new WaitForSeconds(this.duration.GetValue(context));

			// If this action was stopped during the wait, no children are started.
			if (this.IsRunning) {
				List<Deferred> actionResults = new List<Deferred>();
				List<CATAction> actions_ = this.Actions;
				for (int i = 0; i < actions_.Count; i++) {
					actionResults.Add(actions_[i].Run(context));
				}

				// The coroutine, and so this action, lasts until the gathered children have all
				// finished.
				yield return Deferred.GatherResults(actionResults);
			}
		}

		public override bool Stop() {
			if (!this.IsRunning)
				return base.Stop();

			List<CATAction> actions_ = Actions;
			for (int i = 0; i < actions_.Count; i++) {
				if (actions_[i].IsRunning) {
					actions_[i].Stop();
				}
			}

			return base.Stop();
		}

		public override List<ValidationResult> Validate() {
			var results = base.Validate();

			results.AddRange(this.ValidateField("duration"));

			// Both checks apply only to a literal duration, since a referenced value is known only
			// at run time. A value of 0 gives a warning and a negative one an error.
			if (this.duration.IsReference == false && duration.value == 0) {
				results.Add(ValidationResult.Warning(this, "duration", "Delay is set to 0, so this will not do anything."));
			}

			if (this.duration.IsReference == false && duration.value < 0) {
				results.Add(ValidationResult.Error(this, "duration", "Delay must be greater than 0."));
			}

			return results;
		}
	}
}
