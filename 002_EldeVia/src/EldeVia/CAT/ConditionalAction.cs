/*
 * Checks the first active Condition child, then runs either the plain child actions or the else
 * child actions, depending on the boolean result. Run starts the base action, builds a new context
 * with a fresh target list that Check fills, and hands that context to the chosen actions. When
 * all of them have finished, Stop is called, which stops both sets of children and ends this
 * action. Children are sorted into the two sets by their actionTypes value and by whether their
 * name contains "else".
 */
using System.Collections.Generic;
using UnityEngine;

namespace EldeVia.CAT {
	[CATegory("Action/Utility")]
	[CATDescription("Requires a Condition to be childed to it. If the Condition is met, the Actions underneath the Condition will Fire.")]
	[CATAllowSubObjects(typeof(CATCondition), typeof(CATAction))]
	[CATAllowChildActionTypes(CATActionType.Else)]
	public class ConditionalAction : CATAction {
		/// <summary>
		/// True when any plain child action is continuous; else actions are not considered.
		/// </summary>
		public override bool IsContinuous {
			get {
				List<CATAction> actions = Actions;
				for (int i = 0; i < actions.Count; i++) {
					if (actions[i].IsContinuous == true)
						return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Children whose name contains "else" in any case are excluded even when marked None,
		/// and go to ElseActions instead.
		/// </summary>
		public List<CATAction> Actions {
			get {
				return this.FilterChildren<CATAction>(delegate(CATAction action) {
					if (action.name.ToLower().Contains("else")) {
						return false;
					}
					// Any other marked type, such as Else, keeps the child out of this list.
					if (action.actionTypes != CATActionType.None) {
						return false;
					}
					return true;
				});
			}
		}

		public List<CATAction> ElseActions {
			get {
				// A child is an else action when it is marked Else or its name contains "else" in
				// any case. A child marked with another type and without "else" in its name is in
				// neither list.
				return this.FilterChildren<CATAction>(delegate(CATAction action) {
					if (action.actionTypes == CATActionType.Else) {
						return true;
					}
					if (action.name.ToLower().Contains("else")) {
						return true;
					}
					return false;
				});
			}
		}

		public CATCondition Condition {
			get {
				// Only the topmost active Condition child is returned, or null when there is none.
				for (int i = 0; i < this.transform.childCount; ++i) {
					CATCondition condition = this.transform.GetChild(i).GetComponent<CATCondition>();
					if (condition == null)
						continue;
					if (!condition.gameObject.activeSelf)
						continue;
					return condition;
				}
				return null;
			}
		}

		public override Deferred Run(CATContext context) {
			if (this.IsRunning)
				return base.Run(context);

			var results = base.Run(context);

			// The chosen actions get this copy, so the targets found by the condition reach them
			// without touching the caller's context.
			CATContext newContext = new CATContext(context);
			newContext.targets = new List<GameObject>();
			this.Condition.Check(context, newContext.targets).AddBoth(
				delegate(object result, object[] args) {
					// If this action was stopped while the condition was being checked, the result
					// is ignored and no children run.
					if (!this.IsRunning)
						return null;

					List<CATAction> actions;
					List<Deferred> actionResults = new List<Deferred>();
					// The result of Check is cast to bool, so it must carry a bool.
					if ((bool)result) {
						// The Condition was met, fire the Actions
						actions = Actions;
					} else {
						// The Condition was not met, fire the Else Actions
						actions = ElseActions;
					}
					for (int i = 0; i < actions.Count; i++) {
						actionResults.Add(actions[i].Run(newContext));
					}

					// This action ends only after every started child has finished.
					Deferred.GatherResults(actionResults).AddBoth(
						delegate(object result2, object[] args2) {
							// stop all of the actions
							this.Stop();
							return null;
						});
					return null;
				});

			return results;
		}

		public override bool Stop() {
			if (!this.IsRunning)
				return base.Stop();

			// Both sets are stopped, whichever of them ran.
			List<CATAction> actions_ = this.Actions;
			for (int i = 0; i < actions_.Count; i++) {
				actions_[i].Stop();
			}

			actions_ = this.ElseActions;
			for (int i = 0; i < actions_.Count; i++) {
				actions_[i].Stop();
			}
			
			return base.Stop();
		}

		public override List<ValidationResult> Validate() {
			var results = base.Validate();

			var conditionCount = this.FilterChildren<CATCondition>(null).Count;

			bool hasActions = false;
			// Any child with a CATAction counts here, including inactive children and else
			// actions.
			foreach (Transform t in this.transform) {
				if (t.GetComponent<CATAction>() != null) {
					hasActions = true;
				}
			}

			if (conditionCount > 1) {
				results.Add(ValidationResult.Warning(this, "ConditionalAction", "You have multiple Conditions childed to this Conditional Action. Conditional Action will only evaluate the top most Condition."));
			} else if (conditionCount == 0) {
				results.Add(ValidationResult.Error(this, "ConditionalAction", "You need at least one Condition childed to Conditional Action."));
			}

			if (!hasActions) {
				results.Add(ValidationResult.Warning(this, "ConditionalAction", "You have no Actions childed to this Conditional Action. Nothing will happen."));
			}

			return results;
		}
	}
}
