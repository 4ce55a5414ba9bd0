/*
 * Runs its start children when it starts and its stop children when it is stopped, and never
 * finishes by itself. Children marked Stop, or whose name contains "stop", are stop children; the
 * others marked None are start children. Run stores the context so Stop can hand it to the stop
 * children. Stop completes this action's Deferred only after all of them have finished.
 */
using System;
using System.Collections.Generic;
using EldeVia.CAT.Values;
using UnityEngine;
using UnityEngine.Events;

namespace EldeVia.CAT {
	[CATegory("Action/Utility")]
	[CATAllowSubObjects(typeof(CATAction))]
	[CATDescription("Action to run other actions when it starts or finishes. Any actions underneath will be run at start unless they are marked as Stop Actions, in which case they will be run on stop.")]
	[CATAllowChildActionTypes(CATActionType.Stop)]
	public class OnStartAndStopAction : CATAction {
		private CATContext context;
		private List<GameObject> targets;

		/// <summary>
		/// Always continuous, so only an outside Stop ends it.
		/// </summary>
		public override bool IsContinuous {
			get { return true; }
		}

		/// <summary>
		/// A name containing "stop" in any case moves a child of type None to StopActions.
		/// </summary>
		public List<CATAction> StartActions {
			get {
				return this.FilterChildren<CATAction>(delegate(CATAction action) {
					if (action.name.ToLower().Contains("stop")) {
						return false;
					}
					if (action.actionTypes != CATActionType.None) {
						return false;
					}
					return true;
				});
			}
		}

		public List<CATAction> StopActions {
			get {
				return this.FilterChildren<CATAction>(delegate(CATAction action) {
					if (action.actionTypes == CATActionType.Stop) {
						return true;
					}
					if (action.name.ToLower().Contains("stop")) {
						return true;
					}
					return false;
				});
			}
		}

		public override Deferred Run(CATContext context) {
			// A second Run while running returns the existing Deferred without starting the
			// children again.
			if (this.IsRunning)
				return this.runDeferred;
			
			Deferred results = base.Run(context);
			this.context = context;

			List<CATAction> actions_ = this.StartActions;
			for (int i = 0; i < actions_.Count; i++) {
				// The start children are not awaited, so their completion does not end this
				// action.
				actions_[i].Run(context);
			}
			return results;
		}

		public override bool Stop() {
			if (!this.IsRunning)
				return false;

			// runDeferred is kept in copy and cleared at once, so it can be completed later, after
			// the stop children have run.
			Deferred copy = this.runDeferred;
			this.runDeferred = null;

			List<CATAction> actions_ = this.StartActions;
			for (int i = 0; i < actions_.Count; i++) {
				actions_[i].Stop();
			}

			actions_ = this.StopActions;
			List<Deferred> results = new List<Deferred>();
			for (int i = 0; i < actions_.Count; i++) {
				results.Add(actions_[i].Run(context));
			}

			// Stop returns true before the stop children finish; the Deferred from Run completes
			// only when all of them have.
			Deferred.GatherResults(results).AddBoth(
				delegate(object result, object[] args) {
					copy.Callback(true);
					return result;
				});
			return true;
		}

		public override List<ValidationResult> Validate() {
			List<ValidationResult> results = base.Validate();

			if (this.StartActions.Count == 0 && this.StopActions.Count == 0) {
				results.Add(ValidationResult.Warning(this, string.Empty, "At least one start or stop action should be defined."));
			}

			List<CATAction> actions_ = this.StopActions;

			// Each continuous stop child adds an error, naming that child in the message.
			for (int i = 0; i < actions_.Count; i++) {
				if (actions_[i].IsContinuous) {
					results.Add(ValidationResult.Error(this, string.Empty, "Stop actions can not be continuous. Please remove or reconfigure " + actions_[i].name + "."));
				}
			}

			return results;
		}
	}
}
