/*
 * Runs one stage of a quest. Setting Status runs the stage's child actions and switches its child
 * Step components on or off. A subscription on each step's Status event completes the stage once
 * every non-optional step is complete. Completing the stage moves the parent Quest to the next
 * stage, or completes the quest after the last stage. GetState and SetState save and restore the
 * stage's status and each step's state. Activate resumes a stage whose restored status is already
 * Active.
 */
using System;
using System.Collections.Generic;
using EldeVia.CAT;
using UnityEngine;

namespace EldeVia.Quests {
	[CATAllowChildActionTypes(CATActionType.Stop | CATActionType.Complete)]
	public class Stage : CATEventManager, IQuestPart {

		public CAT.Values.LocalizedValue stageName;
		public CAT.Values.LocalizedValue description;

		public string Name {
			get { return stageName.GetLocalizedString(); }
		}
		public string Description {
			get { return description.GetLocalizedString(); }
		}
		/// <summary>
		/// Returns the first child step whose status is Active, in child order, or null when no
		/// step is Active.
		/// </summary>
		public Step TopStep {
			get {
				List<Step> steps = Steps;
				for(int i = 0; i < steps.Count; i++) {
					if(steps[i].Status == QuestStatus.Active) {
						return steps[i];
					}
				}
				return null;
			}
		}

		private QuestStatus status;
		/// <summary>
		/// Holds the handles from the step subscriptions, so leaving the Active state can
		/// unsubscribe them; the list is replaced each time the stage becomes Active or Activate
		/// runs.
		/// </summary>
		private List<EventSubscription> stepSubscriptions;
		/// <summary>
		/// Set only while SetState runs; Status assignments in that time store the value without
		/// firing events or running actions.
		/// </summary>
		private bool initializing;

		/// <summary>
		/// Gets or sets the status of this stage.  When you set the status,
		/// all start/stop/complete actions are run as appropriate.
		/// </summary>
		/// <value>The status.</value>
		public QuestStatus Status {
			get {
				return status;
			}
			set {
				// Setting the value the stage already has does nothing, so setting Active again
				// does not rerun start actions or add a second set of step subscriptions.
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
					List<CATAction> actions = StartActions;
					for (int i = 0; i < actions.Count; i++) {
						actions[i].Run(new CATContext(transform.parent.gameObject));
					}
					actions = StopActions;
					for (int i = 0; i < actions.Count; i++) {
						actions[i].Stop();
					}
					List<Step> steps = Steps;
					stepSubscriptions = new List<EventSubscription>();
					for (int i = 0; i < steps.Count; i++) {
						steps[i].Status = QuestStatus.Active; // activates steps
						// When any step completes, the handler checks every step again. Example:
						// steps A and B are required and C is optional; A completing returns early
						// because B is not Complete, and B completing then completes the stage
						// whatever C's status is.
						stepSubscriptions.Add(steps [i].Subscribe ("Status", delegate(CATEvent evt) {
							QuestStatus stepStatus = (QuestStatus)evt.data;
							if (stepStatus == QuestStatus.Complete) {
								for (int j = 0; j < steps.Count; j++) {
									if (steps[j].isOptional.GetValue(new CATContext(transform.parent.gameObject))) {
										continue; // we don't need to check optional steps
									}
									if (steps[j].Status != QuestStatus.Complete) {
										return;
									}
								}
								Status = QuestStatus.Complete;
							}
						}, false));
					}
				}
				else if (oldValue == QuestStatus.Active) {
					// Leaving Active, including going from Active to Complete, reverses the start
					// path: start actions stop, stop actions run, steps are set Inactive and the
					// subscriptions are dropped.
					List<CATAction> actions = StartActions;
					for (int i = 0; i < actions.Count; i++) {
						actions[i].Stop();
					}
					actions = StopActions;
					for (int i = 0; i < actions.Count; i++) {
						actions[i].Run(new CATContext(transform.parent.gameObject));
					}
					List<Step> steps = Steps;
					for (int i = 0; i < steps.Count; i++) {
						steps[i].Status = QuestStatus.Inactive; // de-activates steps
					}
					for(int i = 0; i < stepSubscriptions.Count; i++) {
						stepSubscriptions[i].Unsubscribe();
					}
				}

				// This runs after the leaving-Active branch, so on Active to Complete the steps
				// are already Inactive when the complete actions run.
				if (status == QuestStatus.Complete) {
					List<CATAction> actions = CompleteActions;
					for (int i = 0; i < actions.Count; i++) {
						actions[i].Run(new CATContext(transform.parent.gameObject));
					}
					Quest quest = transform.parent.gameObject.GetComponent<Quest>();
					if(quest != null) {
						if(quest.CurrentStage == this) {
							List<Stage> stages = quest.Stages;
							// Example: with stages [A, B, C], completing B gives index 1 and makes
							// C the current stage; completing C gives index 2, and 3 is not below
							// 3, so the quest is set Complete. A stage that is not the quest's
							// current stage does not advance it.
							int i = stages.IndexOf(this);
							if(i+1 < stages.Count) {
								quest.CurrentStage = stages[i + 1];
							}
							else {
								quest.Status = QuestStatus.Complete;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// This is the resume path after SetState. Unlike the setter, it fires no Status event and
		/// changes no step status; it only calls Activate on steps that are already Active, so
		/// their restored counters are kept.
		/// </summary>
		public void Activate() {
			List<CATAction> actions = StartActions;
			for (int i = 0; i < actions.Count; i++) {
				actions[i].Run(new CATContext(transform.parent.gameObject));
			}
			actions = StopActions;
			for (int i = 0; i < actions.Count; i++) {
				actions[i].Stop();
			}
			List<Step> steps = Steps;
			stepSubscriptions = new List<EventSubscription>();
			for (int i = 0; i < steps.Count; i++) {
				if (steps[i].Status == QuestStatus.Active) {
					steps[i].Activate();
				}
				stepSubscriptions.Add(steps [i].Subscribe ("Status", delegate(CATEvent evt) {
					QuestStatus stepStatus = (QuestStatus)evt.data;
					if (stepStatus == QuestStatus.Complete) {
						for (int j = 0; j < steps.Count; j++) {
							if (steps[j].isOptional.GetValue(new CATContext(transform.parent.gameObject))) {
								continue; // we don't need to check optional steps
							}
							if (steps[j].Status != QuestStatus.Complete) {
								return;
							}
						}
						Status = QuestStatus.Complete;
					}
					// Any change in a step's status, not only completion, asks the parent quest to
					// save.
					Quest quest = transform.parent.gameObject.GetComponent<Quest>();
					if(quest != null) {
						quest.QueueSave();
					}
				}, false));
			}
		}

		/// <summary>
		/// This override is empty, so the base class's Start logic does not run; a stage starts
		/// only through Status or Activate.
		/// </summary>
		protected override void Start() {
			// intentionally left blank
		}

		public bool IsCompleted {
			get {
				return status == QuestStatus.Complete;
			}
		}

		/// <summary>
		/// Start actions are child actions whose names contain neither "stop" nor "complete"
		/// (case-insensitive) and whose actionTypes is zero. Example: an untyped action named
		/// "OnStop" counts as a stop action, not a start action.
		/// </summary>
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

		/// <summary>
		/// An action matches if its actionTypes equals Stop exactly or its name contains "stop"; a
		/// name containing both words puts the action in this list and in CompleteActions.
		/// </summary>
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

		public virtual List<Step> Steps {
			get {
				return FilterChildren<Step>(null, false);
			}
		}

		public List<GameObject> BindableSteps {
			get {
				List<GameObject> steps = new List<GameObject>();
				List<Step> children = FilterChildren<Step>(null, false);
				for(int i = 0; i < children.Count; i++) {
					steps.Add(children[i].gameObject);
				}
				return steps;
			}
		}

        /// <summary>
        /// Saves the steps in a nested dictionary keyed by step name; each value comes from that
        /// step's GetState and carries the inner "name" that SetState matches on.
        /// </summary>
        public Dictionary<string, object> GetState(EldeVia.Storage.IStorageService service)
        {
            Dictionary<string, object> state = new Dictionary<string, object>();

            state["name"] = name;
            state["status"] = (int)status;

            List<Step> steps = Steps;
            Dictionary<string, object> statedSteps = new Dictionary<string, object>();
            state["steps"] = statedSteps;
            for (int i = 0; i < steps.Count; i++) {
                statedSteps[steps[i].name] = steps[i].GetState(service);
            }

            return state;
        }

        public void SetState(Storage.IStorageService service, Dictionary<string, object> state)
        {
            Dictionary<string, object> statedSteps = state["steps"] as Dictionary<string, object>;
            List<Step> steps = Steps;

            initializing = true;

            status = (QuestStatus)state["status"];

            // Matches each saved entry to a child step by its inner "name" value; entries with no
            // matching step are skipped.
            foreach (string title in statedSteps.Keys) {
                Dictionary<string, object> dict = statedSteps[title] as Dictionary<string, object>;
                for (int i = 0; i < steps.Count; i++) {
                    if ((string)dict["name"] == steps[i].name) {
                        steps[i].SetState(service, dict);
                        break;
                    }
                }
            }

            initializing = false;
        }

		public override List<ValidationResult> Validate() {
			List<ValidationResult> results = base.Validate();

			if(Steps.Count == 0) {
				results.Add(ValidationResult.Warning(this, "steps", "No steps are defined."));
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

			if(transform.parent == null
				||
				transform.parent.GetComponent<Quest>() == null) {
				results.Add(ValidationResult.Warning(this, string.Empty, "Please move this Stage to be a child of a Quest."));
			}

			return results;
		}
	}
}
