using UnityEngine;
using System;
using System.Collections.Generic;
using EldeVia.Storage;

namespace EldeVia.CAT
{
	/// <summary>
	/// A CAT State Machine is a collection of States that each contain a collection of CATActions, usually organized into groups that fall into a single 'behavior'. The Machine handles Leaving and Entering the various States to allow the actions specified within to be run.
	/// </summary>
	/// <seealso cref="State"/>
	[CATegory("State Machine")]
	[CATAllowSubObjects(typeof(CATAction), typeof(State))]
	public class StateMachine : CATEventManager, IStorable
	{
		// Storage to support Serialization. 
		public bool persistTransform;
		/// <summary>
		/// storageLevel None turns off both QueueSave and Save.
		/// </summary>
		public StorageLevel storageLevel;
		public StorageKeyType storageKeyType;
		public bool storeInList;
		public string storageKey;

		/// <summary>
		/// Instead of starting 'Run' manually from script or on Awake/Start, you can set this flag to automatically run when the Start happens.
		/// </summary>
		public bool runOnStart = true;

		/// <summary>
		/// The first state that this state machine will Enter when it is Ran.
		/// </summary>
		public EnumState InitialState;

		/// <summary>
		/// States, along with CATActions, can be pre-defined in a template on the State Machine component. Any State you create on this state machine that has a matching name with a state in the Template will override the template defintion for this machine.
		/// </summary>
		/// <example>
		/// 1. Define several State Machines for a menu system with many different panels.
		/// 2. Create a new State Machine with a State for each menu panel.
		/// 3. Under 'Run on Awake', invoke 'Run'. 
		/// </example>
		public StateMachine template;

		/// <summary>
		/// The flag is true from a change until end of frame. While it is set, further ChangeState
		/// calls are queued.
		/// </summary>
		bool changingState;
		State changingTo;

		Collision currentCollision;
		public Collision CurrentCollision
		{
			get
			{
				return currentCollision;
			}
		}
		Collision2D currentCollision2D;
		public Collision2D CurrentCollision2D
		{
			get
			{
				return currentCollision2D;
			}
		}
		Collider currentTrigger;
		public Collider CurrentTrigger
		{
			get
			{
				return currentTrigger;
			}
		}
		Collider2D currentTrigger2D;
		public Collider2D CurrentTrigger2D
		{
			get
			{
				return currentTrigger2D;
			}
		}

		bool hasStarted;
		DelayedCall queuedSaveCall = null;

		class QueuedState
		{
			public State state;
			public CATContext context;
			public Deferred dfrd;

			public QueuedState(State st, CATContext ctx)
			{
				state = st;
				context = ctx;
				dfrd = new Deferred();
			}
		}

		State currentState = null;
		// The state left on disable, entered again on enable unless the state is changed meanwhile.
		State resumeState = null;

		List<QueuedState> queuedStates = new List<QueuedState>();

		/// <summary>
		/// Access the current state. Interacts with the CurrentStateName value.
		/// </summary>
		public State CurrentState
		{
			get
			{
				return currentState;
			}
			set
			{
				// Assigning null leaves the current state without entering another.
				ChangeState(value, new CATContext(gameObject, new List<GameObject>()));
			}
		}

		/// <summary>
		/// Access the current state by name. Interacts with the CurrentState value.
		/// </summary>
		public string CurrentStateName
		{
			// uses as string
			get
			{
				if (currentState != null)
				{
					return currentState.name;
				}
				else
				{
					return null;
				}
			}
			// sets just the name string value
			set
			{
				// Only direct children are matched by name. An unknown name is ignored without a
				// warning.
				Transform stateChild = transform.Find(value);
				if (stateChild == null)
				{
					return;
				}

				State state = stateChild.GetComponent<State>();
				if (state == null)
				{
					return;
				}

				CurrentState = state;
			}
		}

		/// <summary>
		/// Get the start actions defined for this State Machine. Child actions with the 'Stop' action type are considered run actions.
		/// </summary>
		public virtual List<CATAction> StartActions
		{
			get
			{
				// Any child action without the Stop type, including one whose name contains
				// "stop", runs when the machine runs.
				return FilterChildren<CATAction>(act => !act.HasActionType(CATActionType.Stop));
			}
		}

		/// <summary>
		/// Get a list of child states for this State Machine.
		/// </summary>
		public virtual List<State> States
		{
			get
			{
				return FilterChildren<State>();
			}
		}

		/// <summary>
		/// The Deferred that is returned completes when the entered state is later left, not when
		/// this change finishes.
		/// </summary>
		public Deferred ChangeState(State newState, CATContext context)
		{
			// Ensure the context is the correct context for this game object, i.e. we don't have local transitions within a 'foreign' state machine
			// copy any scope params if we do change it
			if (context.owner != gameObject)
			{
				Dictionary<string, Values.ICATValue> scope = context.scope;
				context = new CATContext(context, gameObject);
				context.scope = scope;
			}
			resumeState = null;

			// If the state machine is disabled, just change the state, do nothing else.
			if (!gameObject.activeSelf)
			{
				if (currentState != null)
				{
					currentState.Leave(context);
				}
				currentState = newState;
				return Deferred.Succeed(true);
			}

			// If we are already changing state, queue it
			if (changingState)
			{
				// If we are queuing the same state as we are changing now (or have changed now / in the past) we can just return, since it doesn't change anything to leave/come into the same state
				if (newState != changingTo)
				{
					QueuedState state = new QueuedState(newState, context);
					queuedStates.Add(state);
					return state.dfrd;
				}
				else
				{
					return Deferred.Succeed(true);
				}
			}
			else
			{
				changingState = true;
				changingTo = newState;
			}

			if (currentState != null)
			{
				currentState.Leave(context);
			}

			// A null newState leaves the machine with no current state and still fires
			// "changedState".
			currentState = newState;

			// Blank success if there is not a current state (probably this component is disabled or destroyed in an event)
			Deferred returnVal = Deferred.Succeed(true);
			if (currentState != null)
			{
				returnVal = currentState.Enter(context);
			}
			FireEvent("changedState", CurrentState);
			QueueSave();

			// Starting a routine to allow states to remove themselves before the next one comes in
			if (gameObject.activeInHierarchy)
			{
				StartCoroutine(FinishChange());
			}
			else
			{
				changingState = false;
			}
			return returnVal;
		}

		/// <summary>
		/// The save is debounced by 0.5 seconds. Later calls in that window are dropped, and Save
		/// clears the token so a pending callback is skipped.
		/// </summary>
		public void QueueSave()
		{
			if (storageLevel == StorageLevel.None)
			{
				return;
			}
			if (queuedSaveCall != null)
			{
				return;
			}

			Conductor conductor = Conductor.GetConductor();
			if (conductor == null)
			{
				return;
			}

			queuedSaveCall = conductor.CallLater(param => {
				if (queuedSaveCall == null)
				{
					return;
				}
				Save();
			}, 0.5f);
		}

		/// <summary>
		/// Waiting one frame lets states remove themselves before the next queued one is entered.
		/// Only one queued state is taken per frame, in FIFO order.
		/// </summary>
		System.Collections.IEnumerator FinishChange()
		{

			yield return new WaitForEndOfFrame();

			changingState = false;

			// if there is a queued state, change to it
			if (queuedStates.Count > 0)
			{
				QueuedState qs = queuedStates[0];
				queuedStates.RemoveAt(0);

				ChangeState(qs.state, qs.context).AddBoth((result, args) => {
					qs.dfrd.Callback(result);
					return null;
				});
			}
		}

		public Deferred ChangeState(string newStateName, CATContext context)
		{
			Transform stateChild = transform.Find(newStateName);
			if (stateChild == null)
			{
				Debug.LogWarning("Couldn't find state " + newStateName, gameObject);
				// Returns null rather than a failed Deferred, so callers must check for null
				// before chaining.
				return null;
			}

			State state = stateChild.GetComponent<State>();
			if (state == null)
			{
				Debug.LogWarning("Wasn't a state " + newStateName);
				return null;
			}

			return ChangeState(state, context);
		}
        
        // Catalogs if it has been run
		public bool IsRunning
        {
			get;
			set;
        }

		#region API methods for programmatic use

		protected override void Start()
		{
			base.Start();

			if (runOnStart)
			{
				Run();
			}
		}

		/// <summary>
		/// Run waits until the Conductor has started, then retries. It is a no-op while already
		/// running.
		/// </summary>
		public void Run()
		{
			if (IsRunning)
			{
				return;
			}

			// if initialized, can't run because we want to wait for CAT to actually be up before starting
			if (Conductor.GetConductor() != null && !Conductor.GetConductor().Started)
			{
				Conductor.GetConductor().CallOnInitialized(conductor => {
					Run();
				});
				return;
			}

			IsRunning = true;
			if (!hasStarted)
			{
				ProcessTemplate();
			}
			hasStarted = true;

			// Initial state
			if (CurrentState == null)
			{
				CurrentStateName = InitialState.value;
			}

			// Start 'startActions'
			List<CATAction> actions = StartActions;
			// Start actions get a fresh context owned by this object with no related objects.
			CATContext iterationContext = new CATContext();
			iterationContext.owner = gameObject;
			for (int i = 0; i < actions.Count; i++)
			{
				actions[i].Run(iterationContext);
			}
		}

        public void Stop()
        {
			if (!IsRunning)
            {
				return;
            }

			IsRunning = false;
			// Going through the setter means the current state's Leave and stop actions run.
			CurrentState = null;

			// Stop 'startActions'
			List<CATAction> actions = StartActions;
			for (int i = 0; i < actions.Count; i++)
			{
				actions[i].Stop();
			}
		}

		public State GetStateByName(string stateName)
		{
			Transform stateChild = transform.Find(stateName);
			if (stateChild == null)
			{
				return null;
			}

			State state = stateChild.GetComponent<State>();
			if (state == null)
			{
				return null;
			}

			return state;
		}

		/// <summary>
		/// States with the same name already on this machine take precedence and are not copied.
		/// Non-State children of the template are always copied, so this is only done on the first
		/// run.
		/// </summary>
		private void ProcessTemplate()
		{
			if (template == null)
			{
				return;
			}

			// An empty initial state falls back to the template's initial state.
			if (InitialState.IsEmpty)
			{
				InitialState.value = template.InitialState.value;
			}

			for (int i = 0; i < template.transform.childCount; i++)
			{
				Transform templateEntity = template.transform.GetChild(i);
				State templateState = templateEntity.GetComponent<State>();
				if (templateState != null)
				{
					State childState = GetStateByName(templateState.name);
					if (childState == null)
					{
						State state = Instantiate(templateState, transform);
						if (state != null)
						{
							state.name = templateState.name;
						}
					}
				}
				else
				{
					Transform t = Instantiate(templateEntity, transform);
					if (t != null)
					{
						t.name = templateEntity.name;
					}
				}
			}
		}

		#endregion

		#region Validation

		public override List<ValidationResult> Validate()
		{
			List<ValidationResult> errors = base.Validate();

			if (this == null)
			{
				return errors;
			}

			bool initialStateExists = false;
			List<State> children = States;
			for (int i = 0; i < children.Count; i++)
			{
				State iterationState = children[i];
				if (iterationState.name == InitialState.value)
				{
					initialStateExists = true;
				}

				// Pairwise comparison is O(n²). A name repeated three times reports three errors.
				for (int j = i + 1; j < children.Count; j++)
				{
					if (iterationState.name == children[j].name)
					{
						errors.Add(ValidationResult.Error(this, "states", "More than one state has the name " + iterationState.name + ". This will cause undefined results when switching to this state. Please rename one of the duplicates."));
					}
				}
			}

			// Templates do not have all fields entered, so we want to walk the template too
			if (template != null)
			{
				// From here on, children refers to the template's states, so the "not set" warning
				// below depends on the template's state count.
				children = template.States;
				foreach (State state in children)
				{
					if (state.name == InitialState.value)
					{
						initialStateExists = true;
					}
				}
			}

			// Having Initial State Name declared is only an issue if there are any states
			if (!initialStateExists)
			{
				if (InitialState != null && InitialState.IsEmpty)
				{
					if (children.Count > 0)
					{
						errors.Add(ValidationResult.Warning(this, "InitialState", "Initial State Name is not set, no state will be started."));
					}

				}
				else if (InitialState != null)
				{
					errors.Add(ValidationResult.Error(this, "InitialState", "State named '" + InitialState.value + "' does not exist. Please create it or update the field."));
				}
			}

			return errors;
		}

		#endregion

		#region Unity methods

		/// <summary>
		/// Before the first Run there is nothing to tear down, and the matching OnEnable must not
		/// enter states either.
		/// </summary>
		private void OnDisable()
		{
			if (!hasStarted)
			{
				return;
			}

			FireEvent("Disabled", this);
			FireEvent("IsEnabled", false);

			// The state is left here and remembered, so OnEnable can enter it again.
			State lastState = currentState;
			if (currentState != null)
			{
				currentState.Leave(new CATContext(gameObject));
			}
			currentState = null;
			Stop();
			resumeState = lastState;
			// Clears a change that was cut off when the coroutine halted on disable.
			changingState = false;
		}
		private void OnEnable()
		{
			if (!hasStarted)
			{
				return;
			}

			FireEvent("Enabled", this);
			FireEvent("IsEnabled", true);

			// enter the last state we were in, if any, else don't enter anything
			if (currentState != null)
			{
				// The state is entered again but IsRunning stays false after the Stop in
				// OnDisable, so a later Run repeats the start actions.
				currentState.Enter(new CATContext(gameObject));
			}
			else if (resumeState != null)
			{
				CurrentState = resumeState;
			}
			else
			{
				CurrentStateName = InitialState.value;
			}

			// Start 'startActions'
			List<CATAction> actions = StartActions;
			CATContext iterationContext = new CATContext(gameObject);
			for (int i = 0; i < actions.Count; i++)
			{
				actions[i].Run(iterationContext);
			}
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			// A pending debounced save is flushed on destroy so the change is not lost.
			if (queuedSaveCall != null)
			{
				Save();
			}

			if (currentState != null)
			{
				currentState.Leave(new CATContext(gameObject));
			}
			Stop();
		}

		private void OnTriggerEnter(Collider col)
		{
			currentTrigger = col;
			FireEvent("OnTriggerEnter", col);
		}
		private void OnTriggerExit(Collider col)
		{
			currentTrigger = null;
			FireEvent("OnTriggerExit", col);
		}
		private void OnTriggerEnter2D(Collider2D col)
		{
			currentTrigger2D = col;
			FireEvent("OnTriggerEnter", col);
		}
		private void OnTriggerExit2D(Collider2D col)
		{
			currentTrigger2D = null;
			FireEvent("OnTriggerExit", col);
		}

		private void OnCollisionEnter(Collision col)
		{
			currentCollision = col;
			FireEvent("OnCollisionEnter", col);
		}
		private void OnCollisionExit(Collision col)
		{
			currentCollision = null;
			FireEvent("OnCollisionExit", col);
		}
		private void OnCollisionEnter2D(Collision2D col)
		{
			currentCollision2D = col;
			FireEvent("OnCollisionEnter", col);
		}
		private void OnCollisionExit2D(Collision2D col)
		{
			currentCollision2D = null;
			FireEvent("OnCollisionExit", col);
		}

		private void OnMouseDown()
		{
			FireEvent("MouseDown", this);
		}
		private void OnMouseUp()
		{
			FireEvent("MouseUp", this);
		}

		private void OnBecameInvisible()
		{
			FireEvent("IsVisible", false);
		}
		private void OnBecameVisible()
		{
			FireEvent("IsVisible", true);
		}

		public virtual string GetTypeName(IStorageService service)
		{
			if (storageKeyType == StorageKeyType.InstanceName)
			{
				// Clones share their prefab's key, because "(Clone)" is removed from instance
				// names.
				return name.Replace("(Clone)", string.Empty);
			}
			else
			{
				return GetType().Name;
			}
		}

		public virtual List<string> GetStorageKeys(IStorageService service)
		{
			List<string> keys = StorageUtilities.GetGenericStorageKeys(storageLevel);
			keys.Add("storageKey");
			return keys;
		}

		public Dictionary<string, object> GetState(IStorageService service)
		{
			Dictionary<string, object> stateDict = new Dictionary<string, object>();

			if (string.IsNullOrEmpty(storageKey))
			{
				// A key is generated once and kept, so a record saved later overwrites this one
				// instead of adding another.
				storageKey = System.Guid.NewGuid().ToString();
			}
			stateDict["storageKey"] = storageKey;
			StorageUtilities.AddGenericStorageKeys(storageLevel, stateDict);
			stateDict["currentState"] = CurrentStateName;
			if (persistTransform)
			{
				stateDict["position"] = new List<float> {transform.position.x, transform.position.y, transform.position.z };
				// Rotation is written in w, x, y, z order, which SetState relies on.
				stateDict["rotation"] = new List<float> { transform.rotation.w, transform.rotation.x, transform.rotation.y, transform.rotation.z };
			}

			Dictionary<string, object> components = new Dictionary<string, object>();
			IStorable[] cpts = GetComponents<IStorable>();
			foreach (var cpt in cpts)
			{
				// Should support things that are not custom monobehaviors
				if ((cpt as StateMachine) == this)
				{
					continue;
				}
				components[cpt.GetTypeName(service)] = cpt.GetState(service);
			}
			stateDict["components"] = components;

			Dictionary<string, object> children = new Dictionary<string, object>();
			IStorable[] childCpts = GetComponentsInChildren<IStorable>();
			foreach (var childCpt in childCpts)
			{
				// GetComponents doesn't return custom behaviours
				if (childCpt is CATCustomMonoBehaviour || (childCpt as MonoBehaviour).gameObject == gameObject)
				{
					continue;
				}
				string childName = (childCpt as MonoBehaviour).name;
				if (!children.ContainsKey(childName))
				{
					children[childName] = new Dictionary<string, object>();
				}
				components = children[childName] as Dictionary<string, object>;
				components[childCpt.GetTypeName(service)] = childCpt.GetState(service);
			}
			stateDict["children"] = children;

			return stateDict;
		}

		public void SetState(IStorageService service, Dictionary<string, object> state)
		{
			storageKey = (string)state["storageKey"];

			CurrentStateName = (string)state["currentState"];
			if (persistTransform && state.ContainsKey("position"))
			{
				// Numbers can come back from storage as double[] or int[]. Any other type leaves
				// the transform unchanged.
				double[] posAsDoubles = state["position"] as double[];
				if (posAsDoubles != null)
				{
					transform.position = new Vector3(Convert.ToSingle(posAsDoubles[0]), Convert.ToSingle(posAsDoubles[1]), Convert.ToSingle(posAsDoubles[2]));
				}
				else
				{
					int[] posAsInts = state["position"] as int[];
					if (posAsInts != null)
					{
						transform.position = new Vector3(Convert.ToSingle(posAsInts[0]), Convert.ToSingle(posAsInts[1]), Convert.ToSingle(posAsInts[2]));
					}
				}

				// rotation is stored as w, x, y, z
				posAsDoubles = state["rotation"] as double[];
				if (posAsDoubles != null)
				{
					// Unity's Quaternion constructor takes x, y, z, w, so index 0 (w) goes last.
					transform.rotation = new Quaternion(Convert.ToSingle(posAsDoubles[1]), Convert.ToSingle(posAsDoubles[2]), Convert.ToSingle(posAsDoubles[3]), Convert.ToSingle(posAsDoubles[0]));
				}
				else
				{
					int[] rotAsInts = state["rotation"] as int[];
					if (rotAsInts != null)
					{
						transform.rotation = new Quaternion(Convert.ToSingle(rotAsInts[1]), Convert.ToSingle(rotAsInts[2]), Convert.ToSingle(rotAsInts[3]), Convert.ToSingle(rotAsInts[0]));
					}
				}
			}

			Dictionary<string, object> components = state["components"] as Dictionary<string, object>;
			IStorable[] cpts = GetComponents<IStorable>();
			foreach (var cpt in cpts)
			{
				// Should support things that are not custom monobehaviors
				if (cpt as StateMachine == this)
				{
					continue;
				}
				// Throws KeyNotFoundException if a component added after saving has no entry.
				cpt.SetState(service, components[cpt.GetTypeName(service)] as Dictionary<string, object>);
			}

			Dictionary<string, object> children = state["children"] as Dictionary<string, object>;
			IStorable[] childCpts = GetComponentsInChildren<IStorable>();
			foreach (var childCpt in childCpts)
			{
				string childName = (childCpt as MonoBehaviour).name;
				if (childCpt is CATCustomMonoBehaviour || !children.ContainsKey(childName) || (childCpt as MonoBehaviour).gameObject == gameObject)
				{
					continue;
				}
				components = children[childName] as Dictionary<string, object>;
				childCpt.SetState(service, components[childCpt.GetTypeName(service)] as Dictionary<string, object>);
			}
		}

		public Deferred Save()
		{
			if (storageLevel == StorageLevel.None)
			{
				return Deferred.Succeed(true);
			}
			if (queuedSaveCall != null)
			{
				queuedSaveCall = null;
			}
			Conductor conductor = Conductor.GetConductor();
			if (conductor == null)
			{
				return Deferred.Fail(new System.Exception("No storage service."));
			}
			IStorageService service = conductor.GetLocalServiceByInterface<IStorageService>();
			if (service == null)
			{
				return Deferred.Fail(new System.Exception("No storage service."));
			}
			if (storeInList)
			{
				return service.UpdateListItem(this);
			}
			else
			{
				return service.Save(this);
			}
		}

		#endregion
	}
}
