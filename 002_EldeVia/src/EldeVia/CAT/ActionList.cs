/*
 * Runs the active child actions of this object as a group: one after another, all at once, or one
 * picked at random. Run starts the base action and then calls StartActions, which counts the
 * children and launches them. Completions come back through RunNext in serial mode, FinishedAction
 * in parallel mode and an inline callback in random mode. currentActionIndex, actionCount,
 * currentAction and context are shared by these callbacks and reset at each StartActions call.
 * When the group is done, FinishedActions is called, which stops this action unless a subclass
 * overrides it.
 */
using System.Collections.Generic;
using System.Linq;
using EldeVia.CAT.Values;
using UnityEngine;
using UnityEngine.Events;

namespace EldeVia.CAT {
	[CATegory("Action/Utility")]
	[CATAllowSubObjects(typeof(CATAction))]
	[CATDescription("Action Lists let you manage groups of actions. You can set them to run in parallel, series or just a single random action.",
		"runType: Set to serial to run each action after the previous finishes, parallel to run all actions at the same time, or single random to pick a random action to run.")]
	public class ActionList : CATAction {
		[Tooltip("Set to serial to run each action after the previous finishes, parallel to run all actions at the same time, or single random to pick a random action to run.")]
		public RunType runType = RunType.serial;

		/// <summary>
		/// In serial mode this is the position of the running child; in parallel mode it is the
		/// number of children that have finished.
		/// </summary>
		private int currentActionIndex;
		private int actionCount;
		private CATAction currentAction;
		protected CATContext context;

		/// <summary>
		/// True as soon as any active child is continuous, so with no children it is false.
		/// </summary>
		public override bool IsContinuous {
			get {
				List<CATAction> actions = this.Actions;
				for (int i = 0; i < actions.Count; i++) {
					if (actions[i].IsContinuous)
						return true;
				}
				return false;
			}
		}

		/// <summary>
		/// True only if every active child is instant, so an empty list counts as instant.
		/// </summary>
		public override bool IsInstant {
			get {
				List<CATAction> actions = this.Actions;
				for (int i = 0; i < actions.Count; i++) {
					if (!actions[i].IsInstant)
						return false;
				}
				return true;
			}
		}

		public override Deferred Run(CATContext context_) {
			// The context is stored before the running check, so a repeated call still replaces
			// the context that RunNext and FinishedAction use later.
			this.context = context_;

			// A second Run while running goes to base.Run without restarting the children.
			if (this.IsRunning)
				return base.Run(this.context);
			Deferred results = base.Run(this.context);

			this.StartActions();

			return results;
		}

		/// <summary>
		/// Only direct children are scanned. A child counts when it has a CATAction and its own
		/// activeSelf is true; its parents' state is not checked.
		/// </summary>
		protected List<CATAction> Actions {
			get {
				List<CATAction> actions_ = new List<CATAction>();
				for (int i = 0; i < this.transform.childCount; i++) {
					CATAction thisAction = this.transform.GetChild(i).GetComponent<CATAction>();
					if (thisAction == null)
						continue;
					if (!thisAction.gameObject.activeSelf)
						continue;
					actions_.Add(thisAction);
				}
				return actions_;
			}
		}

		protected void StartActions() {
			this.currentActionIndex = 0;
			this.actionCount = 0;
			this.currentAction = null;

			List<CATAction> parallelActions = new List<CATAction>();

			// Setup Actions
			for (int i = 0; i < this.transform.childCount; i++) {
				CATAction thisAction = this.transform.GetChild(i).GetComponent<CATAction>();
				if (thisAction == null)
					continue;
				if (!thisAction.gameObject.activeSelf)
					continue;
				// Only the first counted child becomes currentAction, since actionCount is still 0
				// for that child alone.
				if (this.runType == RunType.serial)
					if (actionCount == 0)
						this.currentAction = thisAction;
				this.actionCount++;

				if (this.runType == RunType.parallel || runType == RunType.singleRandom)
					parallelActions.Add(thisAction);
			}

			// Begin Actions
			if (this.runType == RunType.parallel) {
				// Every child is started before any completion is counted, and each one that
				// finishes adds one to currentActionIndex through FinishedAction.
				for (int i = 0; i < parallelActions.Count; i++) {
					var results = parallelActions[i].Run(this.context);
					results.AddBoth(this.FinishedAction);
				}
			} else if (this.runType == RunType.singleRandom && parallelActions.Count > 0) {
				// Range with ints excludes the upper bound, so with 3 actions the index is 0, 1 or
				// 2. With no actions nothing is started, as in the other modes.
				int randomIndex = UnityEngine.Random.Range(0, parallelActions.Count);
				this.currentAction = parallelActions[randomIndex];
				var result = this.currentAction.Run(this.context);
				result.AddBoth(
					delegate(object operationResult, object[] args) {
						this.FinishedActions();
						return null;
					});
			} else if (this.runType == RunType.serial && this.currentAction != null) {
				// Only the first child is started here; RunNext starts each following one when the
				// previous one finishes.
				var result = this.currentAction.Run(this.context);
				result.AddBoth(this.RunNext);
			}
		}

		/// <summary>
		/// Subclasses override this to react to the end of one pass instead of stopping.
		/// </summary>
		protected virtual void FinishedActions() {
			this.Stop();
		}

		private object RunNext(object result, object[] args) {
			// Completions that arrive after Stop are ignored, so a stopped list does not start
			// further children.
			if (!this.IsRunning)
				return null;
			this.currentActionIndex++;
			if (this.currentActionIndex >= this.actionCount) {
				this.FinishedActions();
				return null;
			}

			// Positions are recounted from the children on every call. Example: children A, B
			// (inactive) and C give actionCount 2. When A finishes the index becomes 1, the loop
			// skips B, and C, at loopIndex 1, runs. When C finishes, 2 >= 2 ends the list.
			int loopIndex = 0;
			for (int i = 0; i < this.transform.childCount; i++) {
				CATAction thisAction = this.transform.GetChild(i).GetComponent<CATAction>();
				if (thisAction == null)
					continue;
				if (!thisAction.gameObject.activeSelf)
					continue;
				if (this.runType == RunType.serial && loopIndex == this.currentActionIndex) {
					this.currentAction = thisAction;
					thisAction.Run(this.context).AddBoth(this.RunNext);
					break;
				}
				loopIndex++;
			}
			return null;
		}

		private object FinishedAction(object result, object[] args) {
			if (!this.IsRunning)
				return null;
			// Example: with three parallel children, the third completion brings the count to 3,
			// which equals actionCount and ends the list.
			this.currentActionIndex++;
			if (this.currentActionIndex >= this.actionCount)
				this.FinishedActions();
			return null;
		}

		public override bool Stop() {
			if (!this.IsRunning)
				return base.Stop();

			if (this.runType == RunType.serial || runType == RunType.singleRandom) {
				// Moving the index to the end makes the list count as finished for any later
				// RunNext.
				this.currentActionIndex = this.actionCount;
				if (this.currentAction != null) {
					this.currentAction.Stop();
				}
			} else {
				// In parallel mode every active child is stopped, since several may be running.
				for (int i = 0; i < this.transform.childCount; i++) {
					CATAction thisAction = this.transform.GetChild(i).GetComponent<CATAction>();
					if (thisAction == null)
						continue;
					if (!thisAction.gameObject.activeSelf)
						continue;
					thisAction.Stop();
				}
			}
			this.currentAction = null;

			base.Stop();

			return true;
		}

		public override List<ValidationResult> Validate() {
			List<ValidationResult> results = base.Validate();

			List<CATAction> actions = this.Actions;

			if (actions.Count == 0) {
				results.Add(ValidationResult.Warning(this, string.Empty, "Action list is empty, it will not do anything without sub actions."));
			}

			if (this.runType == RunType.serial) {
				// One error is added per continuous child, so two such children give two errors.
				for (int i = 0; i < actions.Count; i++) {
					if (actions[i].IsContinuous) {
						results.Add(ValidationResult.Error(this, "runType", "Run Type can not be set to Serial with continuous actions."));
					}
				}
			}

			return results;
		}
	}
}
