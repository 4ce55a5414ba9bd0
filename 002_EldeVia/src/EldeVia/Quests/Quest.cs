/*
 * Holds a quest's status, its stages and the CAT actions that run as it starts, stops and
 * completes, and keeps them in the storage service. Setting Status or CurrentStage runs those
 * actions, switches stage status and resubscribes to Status events on the current stage and its
 * steps. Each such change, like each of those events, calls QueueSave, which batches saves into
 * one delayed Save. SetState restores saved values with the initializing flag set so the Status
 * setter only stores them, then calls Activate to restart an active quest without firing events.
 * CompletedQuest is a separate storable holding only a quest name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using EldeVia.Storage;
using EldeVia.CAT;
using EldeVia.CAT.Values;

namespace EldeVia.Quests
{
	[CATAllowChildActionTypes(CATActionType.Stop | CATActionType.Complete)]
	public class Quest : CATEventManager, IQuestPart, IStorable
	{
        /// <summary>
        /// Passed to StorageUtilities to choose the generic storage keys for this quest.
        /// </summary>
        public StorageLevel storageLevel;
        /// <summary>
        /// GetState fills this with a new GUID string the first time it is empty and keeps it, so
        /// later saves reuse the same key.
        /// </summary>
        public string storageKey = null;
		/// <summary>
		/// Its value names the stage that is activated when Status becomes Active.
		/// </summary>
		public EnumStage InitialStage;
		public LocalizedValue questName;
		public LocalizedValue description;

		/// <summary>
		/// Backing field that SetState writes directly, bypassing the setter's side effects.
		/// </summary>
		protected QuestStatus status;
		private Stage currentStage = null;
		/// <summary>
		/// True only while SetState runs. It makes the Status setter store the value and return
		/// before any event, action or save.
		/// </summary>
		private bool initializing = false;

		private List<EventSubscription> subscriptions = null;
		/// <summary>
		/// Non-null while a delayed save is pending. Save clears it, which also turns the pending
		/// callback into a no-op.
		/// </summary>
		private DelayedCall queuedSaveCall = null;

		public string Name { get { return questName.GetLocalizedString(); } }
		public string Description { get { return description.GetLocalizedString(); } }

		public QuestStatus Status
		{
			get
			{
				return status;
			}
			set
			{
				// Setting the same value does nothing, so actions never run twice for one state.
				if (status == value)
					return;

				QuestStatus oldStatus = status;
				status = value;

				if (initializing)
					return;

				// Listeners receive the new status before any actions run.
				FireEvent("Status", status);

				// Entering Active runs start actions with the parent object as context, stops stop
				// actions and activates every stage named by InitialStage. If two stages match,
				// the later one becomes currentStage.
				if (status == QuestStatus.Active)
				{
					List<CATAction> actions = StartActions;
					for (int i = 0; i < actions.Count; ++i)
						actions[i].Run(new CATContext(transform.parent.gameObject));

					actions = StopActions;
					for (int i = 0; i < actions.Count; ++i)
						actions[i].Stop();

					List<Stage> stages = Stages;
					for (int i = 0; i < stages.Count; ++i)
					{
						if (stages[i].name == InitialStage.value)
						{
							currentStage = stages[i];
							currentStage.Status = QuestStatus.Active;
						}
					}

					SubscribeToStageEvents();
				}
				else if (oldStatus == QuestStatus.Active)
				{
					List<CATAction> actions = StartActions;
					for (int i = 0; i < actions.Count; ++i)
						actions[i].Stop();

					actions = StopActions;
					for (int i = 0; i < actions.Count; ++i)
						actions[i].Run(new CATContext(transform.parent.gameObject));

					List<Stage> stages = Stages;
					for (int i = 0; i < stages.Count; ++i)
					{
						if (stages[i].Status == QuestStatus.Active)
							stages[i].Status = QuestStatus.Inactive;
					}
				}

				if (status == QuestStatus.Complete)
				{
					List<CATAction> actions = CompleteActions;
					for (int i = 0; i < actions.Count; ++i)
						actions[i].Run(new CATContext(transform.parent.gameObject));
				}

				// Every real change is saved through the delayed batch.
				QueueSave();
			}
		}

		/// <summary>
		/// Restarts an already active quest, as after loading. It handles start and stop actions as
		/// entering Active does, but stages keep their restored status. Each active stage gets
		/// Activate and the last one becomes currentStage, with no Status event or save.
		/// </summary>
		public void Activate()
		{
			List<CATAction> actions = StartActions;
			for (int i = 0; i < actions.Count; ++i)
				actions[i].Run(new CATContext(transform.parent.gameObject));

			actions = StopActions;
			for (int i = 0; i < actions.Count; ++i)
				actions[i].Stop();

			List<Stage> stages = Stages;
			for (int i = 0; i < stages.Count; ++i)
			{
				if (stages[i].Status == QuestStatus.Active)
				{
					currentStage = stages[i];
					currentStage.Activate();
				}
			}

			SubscribeToStageEvents();
		}

		private void SubscribeToStageEvents()
		{
			// Old subscriptions are dropped first so that a stage change never leaves the quest
			// listening to the previous stage.
			UnsubscribeEvents();

			// With no current stage the quest listens to nothing.
			if (currentStage == null)
				return;

			subscriptions = new List<EventSubscription>();
			subscriptions.Add(currentStage.Subscribe("Status", delegate(CATEvent obj)
			{
				QueueSave();
			}, false));

			List<Step> steps = currentStage.Steps;
			for (int i = 0; i < steps.Count; ++i)
			{
				subscriptions.Add(steps[i].Subscribe("Status", delegate(CATEvent obj)
				{
					QueueSave();
				}, false));
			}
		}

		private void UnsubscribeEvents()
		{
			if (subscriptions == null)
				return;

			for (int i = 0; i < subscriptions.Count; ++i)
				subscriptions[i].Unsubscribe();
		}

		/// <summary>
		/// Coalesces saves: while one is pending, further calls return at once. For example, ten
		/// step changes in a burst produce one Save after the 0.5 delay given to CallLater.
		/// </summary>
		public void QueueSave()
		{
			if (queuedSaveCall != null)
				return;

			queuedSaveCall = Conductor.GetConductor().CallLater(delegate(object[] param)
			{
				// Save may already have run directly and cleared the marker, in which case this
				// delayed call skips a second save.
				if (queuedSaveCall == null)
					return;

				Save();
			}, 0.5f);
		}

		public Deferred Save()
		{
			// The marker is cleared first so that changes made during or after this save queue a
			// fresh one.
			queuedSaveCall = null;
			IStorageService service = Conductor.GetConductor().GetLocalServiceByInterface<IStorageService>();
			// Without a storage service the save resolves to false.
			if (service != null)
				return service.UpdateListItem(this);
			else
				return Deferred.Succeed(false);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			// A pending save is flushed at destruction, and clearing the marker makes the delayed
			// callback skip.
			if (queuedSaveCall != null)
				Save();
		}

		public Stage CurrentStage
		{
			get
			{
				return currentStage;
			}
			set
			{
				// Assigning the current stage again changes nothing and queues no save.
				if (value == currentStage)
					return;

				// The old stage is set Inactive only if it is still Active, so a Complete stage
				// keeps its status.
				if (currentStage != null)
				{
					if (currentStage.Status == QuestStatus.Active)
						currentStage.Status = QuestStatus.Inactive;

					UnsubscribeEvents();
				}

				currentStage = value;

				// null is allowed, leaving the quest with no current stage and no subscriptions.
				if (currentStage != null)
				{
					currentStage.Status = QuestStatus.Active;
					SubscribeToStageEvents();
				}

				QueueSave();
			}
		}

		protected List<CATAction> StartActions
		{
			// A start action must have the None type and a name without "stop" or "complete",
			// compared case-insensitively. A None action named with "stop" counts as a stop
			// action instead.
			get { return FilterChildren<CATAction>((CATAction action) => { if (action.name.ToLower().Contains("stop")) return false; if (action.name.ToLower().Contains("complete")) return false; if (action.actionTypes != CATActionType.None) return false; return true; }); }
		}

		/// <summary>
		/// Matches the Stop type, or any name containing "stop" whatever the type, such as a None
		/// action named "StopMusic".
		/// </summary>
		protected List<CATAction> StopActions
		{
			get { return FilterChildren<CATAction>((CATAction action) => { if (action.actionTypes == CATActionType.Stop) return true; if (action.name.ToLower().Contains("stop")) return true; return false; }); }
		}

		/// <summary>
		/// Matches the Complete type or a name containing "complete". An action named "stop
		/// complete" lands in both this list and StopActions.
		/// </summary>
		protected List<CATAction> CompleteActions
		{
			get { return FilterChildren<CATAction>((CATAction action) => { if (action.actionTypes == CATActionType.Complete) return true; if (action.name.ToLower().Contains("complete")) return true; return false; }); }
		}

		/// <summary>
		/// Every child condition, and CanGrant requires all of them.
		/// </summary>
		protected List<CATCondition> GrantConditions
		{
			get { return FilterChildren<CATCondition>(); }
		}

		public List<Stage> Stages
		{
			get { return FilterChildren<Stage>(); }
		}

		/// <summary>
		/// The game objects of Stages, in the same order.
		/// </summary>
		public List<GameObject> BindableStages
		{
			get
			{
				List<GameObject> result = new List<GameObject>();
				foreach (Stage stage in Stages)
				{
					result.Add(stage.gameObject);
				}
				return result;
			}
		}

		/// <summary>
		/// Checks every grant condition, each with its own CATContext built from the caller's, and
		/// resolves true only if every gathered result is true. With no conditions it resolves
		/// true. Each result is cast to bool.
		/// </summary>
		public Deferred CanGrant(CATContext context)
		{
			List<CATCondition> conditions = GrantConditions;
			List<Deferred> checks = new List<Deferred>();
			for (int i = 0; i < conditions.Count; ++i)
			{
				CATContext myContext = new CATContext(context);
				checks.Add(conditions[i].Check(myContext, new List<GameObject>()));
			}

			return Deferred.GatherResults(checks).AddCallback(delegate(object result, object[] args)
			{
				List<object> datas = result as List<object>;
				for (int i = 0; i < datas.Count; ++i)
				{
					if (!(bool)datas[i])
						return Deferred.Succeed(false);
				}

				return Deferred.Succeed(true);
			});
		}

		/// <summary>
		/// Moves to the first stage with that name through CurrentStage and returns true, even when
		/// that stage was already current. Returns false and changes nothing when no stage has the
		/// name.
		/// </summary>
		public bool ChangeStage(string stageName)
		{
			List<Stage> stages = Stages;
			for (int i = 0; i < stages.Count; ++i)
			{
				if (stages[i].name == stageName)
				{
					CurrentStage = stages[i];
					return true;
				}
			}

			return false;
		}

		public string GetTypeName(IStorageService service) { return "Quest"; }
		/// <summary>
		/// The keys that identify this record: the generic ones for storageLevel plus storageKey.
		/// </summary>
		public List<string> GetStorageKeys(IStorageService service)
		{
			List<string> result = StorageUtilities.GetGenericStorageKeys(storageLevel);
			result.Add("storageKey");
			return result;
		}

		public Dictionary<string, object> GetState(IStorageService service)
		{
			Dictionary<string, object> stateBag = new Dictionary<string, object>();

			if (string.IsNullOrEmpty(storageKey))
				storageKey = System.Guid.NewGuid().ToString();
			stateBag["storageKey"] = storageKey;
			stateBag["name"] = name;
			// Status is stored as its int value, and SetState casts it back.
			stateBag["status"] = (int)status;

			StorageUtilities.AddGenericStorageKeys(storageLevel, stateBag);

			// Stage states nest under their stage names. Two stages with one name share an entry,
			// and the later stage wins.
			List<Stage> stages = Stages;
			Dictionary<string, object> stageStates = new Dictionary<string, object>();
			stateBag["stages"] = stageStates;
			for (int i = 0; i < stages.Count; ++i)
			{
				stageStates[stages[i].name] = stages[i].GetState(service);
			}

			return stateBag;
		}

		public void SetState(IStorageService service, Dictionary<string, object> state)
		{
			// Keeps the Status setter inert if it is reached while the stages are restored.
			initializing = true;
			storageKey = (string)state["storageKey"];
			status = (QuestStatus)state["status"];
			if (state.ContainsKey("name"))
				name = (string)state["name"];

			Dictionary<string, object> stageStates = state["stages"] as Dictionary<string, object>;
			List<Stage> stages = Stages;
			// Entries are matched to stages by the name stored inside each entry, not by its key.
			// Entries with no matching stage are ignored, and stages without an entry keep their
			// current state.
			foreach (string key in stageStates.Keys)
			{
				Dictionary<string, object> stageState = stageStates[key] as Dictionary<string, object>;

				for (int i = 0; i < stages.Count; ++i)
				{
					if ((string)stageState["name"] == stages[i].name)
					{
						stages[i].SetState(service, stageState);
						break;
					}
				}
			}
			initializing = false;

			// An active quest restarts its actions and stages here, after the flag is cleared.
			if (status == QuestStatus.Active)
				Activate();
		}

		/// <summary>
		/// Reports an empty InitialStage and any continuous complete or stop action as errors, and
		/// a quest without stages as a warning.
		/// </summary>
		public override List<ValidationResult> Validate()
		{
			List<ValidationResult> result = base.Validate();

			if (InitialStage.IsEmpty)
				result.Add(ValidationResult.Error(this, "initialStageName", "Initial Stage Name must not be empty."));

			if (Stages.Count == 0)
				result.Add(ValidationResult.Warning(this, "stages", "No stages are defined."));

			List<CATAction> actions = CompleteActions;
			for (int i = 0; i < actions.Count; ++i)
			{
				if (actions[i].IsContinuous)
					result.Add(ValidationResult.Error(this, "completeActions", "Complete Actions must not be continuous, but " + actions[i].name + "is."));
			}

			actions = StopActions;
			for (int i = 0; i < actions.Count; ++i)
			{
				if (actions[i].IsContinuous)
					result.Add(ValidationResult.Error(this, "stopActions", "Stop Actions must not be continuous, but " + actions[i].name + "is."));
			}

			return result;
		}
	}

    /// <summary>
    /// A storable record holding only a quest name, always at character storage level, with the
    /// name as its key.
    /// </summary>
    public class CompletedQuest : IStorable
    {
        public string name;

        public CompletedQuest()
        {
        }

        public CompletedQuest(string nm)
        {
            this.name = nm;
        }

        public string GetTypeName(IStorageService service) { return "CompletedQuest"; }
        public List<string> GetStorageKeys(IStorageService service)
        {
            List<string> result = StorageUtilities.GetGenericStorageKeys(StorageLevel.Character);
            result.Add("name");
            return result;
        }

        public Dictionary<string, object> GetState(IStorageService service)
        {
            Dictionary<string, object> stateBag = new Dictionary<string, object>();

            StorageUtilities.AddGenericStorageKeys(StorageLevel.Character, stateBag);
            stateBag["name"] = name;

            return stateBag;
        }

        public void SetState(IStorageService service, Dictionary<string, object> state)
        {
            // Only the name is read back, and a missing "name" entry makes the dictionary indexer
            // throw.
            name = (string)state["name"];
        }
    }
}
