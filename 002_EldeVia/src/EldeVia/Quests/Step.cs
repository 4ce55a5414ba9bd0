/*
 * Tracks one step of a quest. Setting Status to Active loads a countdown from count and starts
 * listening on the step's child triggers; each firing counts down, and a firing when the countdown
 * is already zero completes the step. Leaving Active stops start actions, runs stop actions and
 * stops the triggers, and becoming Complete runs complete actions. Actions run in the context of
 * the step's grandparent, the object above the parent stage. GetState and SetState save and
 * restore status and the remaining count without running actions.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.Quests {
	[CATAllowChildActionTypes(CATActionType.Stop | CATActionType.Complete)]
	public class Step : CATEventManager, IQuestPart {

		public CAT.Values.LocalizedValue stepName;
		public CAT.Values.LocalizedValue description;
		public CAT.Values.BoolValue isOptional;
		public CAT.Values.IntegerValue count;
        
        QuestStatus status;
        /// <summary>
        /// Counts the trigger firings left before completion; it is reset from count each time the
        /// step becomes Active and restored by SetState.
        /// </summary>
        int remain;
        /// <summary>
        /// Set only during SetState, so Status assignments in that time stay silent.
        /// </summary>
        bool initializing;

		public string Name {
			get { return stepName.GetLocalizedString(); }
		}
		public string Description {
			get { return description.GetLocalizedString(); }
		}

		/// <summary>
		/// Gets or sets the status of this step.  When you set the status,
		/// all start/stop/complete actions are run as appropriate.
		/// </summary>
		/// <value>The status.</value>
		public QuestStatus Status {
			get {
				return status;
			}
			set {
				if (status == value) {
					return;
				}
				QuestStatus oldValue = status;
				status = value;

				if (initializing) {
					return;
				}
				FireEvent("Status", status);

				if (status == QuestStatus.Active) {
					// count is read again on every activation, in the context of the parent
					// stage's parent object.
					remain = count.GetValue(new CATContext(transform.parent.parent.gameObject));
					Activate();
				}
				else if (oldValue == QuestStatus.Active) {
					List<CATAction> actions = StartActions;
					for (int i = 0; i < actions.Count; i++) {
						actions[i].Stop();
					}
					actions = StopActions;
					for (int i = 0; i < actions.Count; i++) {
						actions[i].Run(new CATContext(transform.parent.parent.gameObject));
					}
					// And deactivate listeners
					List<CATrigger> triggers = CompleteTriggers;
					for(int i = 0; i < triggers.Count; i++) {
						triggers[i].StopListening();
					}
				}

				// This follows the leaving-Active branch, so an Active step set to Complete first
				// stops its triggers and runs its stop actions, then runs its complete actions.
				if (status == QuestStatus.Complete) {
					List<CATAction> actions = CompleteActions;
					for (int i = 0; i < actions.Count; i++) {
						actions[i].Run(new CATContext(transform.parent.parent.gameObject));
					}
				}
			}
		}

		/// <summary>
		/// The parent Stage also calls this when it resumes a restored Active step; remain keeps
		/// its restored value.
		/// </summary>
		public void Activate() {
			List<CATAction> actions = StartActions;
			for (int i = 0; i < actions.Count; i++) {
				actions[i].Run(new CATContext(transform.parent.parent.gameObject));
			}
			actions = StopActions;
			for (int i = 0; i < actions.Count; i++) {
				actions[i].Stop();
			}
			List<CATrigger> triggers = CompleteTriggers;
			for(int i = 0; i < triggers.Count; i++) {
				triggers[i].StartListening(new CATContext(transform.parent.parent.gameObject, new List<GameObject>()), delegate(CATrigger TriggerList, bool State, List<GameObject> SetTargets) {
					// Completion takes count + 1 firings. Example: count 2 gives remain 2; the
					// first firing leaves 1, the second leaves 0, and the third sets Complete. The
					// trigger's state and targets are ignored.
					if(remain == 0) {
						Status = QuestStatus.Complete;
					}
					else {
						remain--;
					}
				});
			}
		}

		protected List<CATAction> StartActions {
			get {
				return FilterChildren<CATAction>(delegate(CATAction action) {
					if(action.name.ToLower().Contains("stop")) {
						return false;
					}
					if(action.name.ToLower().Contains("complete")) {
						return false;
					}
					if(action.actionTypes != 0) {
						return false;
					}
					return true;
				}, false);
			}
		}

		protected List<CATAction> StopActions {
			get {
				return FilterChildren<CATAction>(delegate(CATAction action) {
					if(action.actionTypes == CATActionType.Stop) {
						return true;
					}
					if(action.name.ToLower().Contains("stop")) {
						return true;
					}
					return false;
				}, false);
			}
		}

		protected List<CATAction> CompleteActions {
			get {
				return FilterChildren<CATAction>(delegate(CATAction action) {
					if(action.actionTypes == CATActionType.Complete) {
						return true;
					}
					if(action.name.ToLower().Contains("complete")) {
						return true;
					}
					return false;
				}, false);
			}
		}

		/// <summary>
		/// Collects only direct children that are on an active GameObject and carry a CATrigger;
		/// deeper or inactive triggers are not listened to.
		/// </summary>
		protected List<CATrigger> CompleteTriggers {
			get {
				List<CATrigger> triggers = new List<CATrigger> ();
				for (int i = 0; i < transform.childCount; i++) {
					CATrigger trigger = transform.GetChild (i).GetComponent<CATrigger> ();
					if (trigger == null) {
						continue;
					}
					if (!trigger.gameObject.activeSelf) {
						continue;
					}
					triggers.Add (trigger);
				}
				return triggers;
			}
		}

        public bool IsCompleted
        {
            get
            {
                return status == QuestStatus.Complete;
            }
        }

        public Dictionary<string, object> GetState(EldeVia.Storage.IStorageService service)
        {
            return new Dictionary<string, object> {
                { "name", name },
                { "status", (int)status },
                { "remain", remain }
            };
        }

        /// <summary>
        /// Writes the fields directly, so no event fires and no actions or triggers start;
        /// Stage.Activate restarts a step whose status is Active.
        /// </summary>
        public void SetState(Storage.IStorageService service, Dictionary<string, object> state)
        {
            initializing = true;
            status = (QuestStatus)state["status"];
            remain = (int)state["remain"];
            initializing = false;
        }
		public override List<ValidationResult> Validate() {
			List<ValidationResult> results = base.Validate();

			results.AddRange(ValidateField("isOptional"));
			results.AddRange(ValidateField("count"));

			// A referenced count is checked only by ValidateField; the negative check applies only
			// to a literal value.
			if(!count.IsReference && count.value < 0) {
				results.Add(ValidationResult.Error(this, "count", "Negative counts are not allowed."));
			}

			if(CompleteTriggers.Count == 0) {
				results.Add(ValidationResult.Warning(this, "completeTriggers", "No completion triggers are defined."));
			}

			List<CATAction> actions = CompleteActions;
			for(int i = 0; i < actions.Count; i++) {
				if(actions[i].IsContinuous) {
					results.Add(ValidationResult.Error(this, "completeActions", "Complete Actions must not be continuous, but " + actions[i].name + "is."));
				}
			}

			actions = StopActions;
			for(int i = 0; i < actions.Count; i++) {
				if(actions[i].IsContinuous) {
					results.Add(ValidationResult.Error(this, "stopActions", "Stop Actions must not be continuous, but " + actions[i].name + "is."));
				}
			}

			// A step takes its action context from its grandparent, so it is expected to sit under
			// a Stage.
			if(transform.parent == null
				||
				transform.parent.GetComponent<Stage>() == null) {
				results.Add(ValidationResult.Warning(this, string.Empty, "Please move this Step to be a child of a Stage."));
			}

			return results;
		}
	}
}
