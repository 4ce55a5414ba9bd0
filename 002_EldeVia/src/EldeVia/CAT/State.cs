using UnityEngine;
using System.Collections.Generic;

namespace EldeVia.CAT
{
	/// <summary>
	/// A State is a container for a collection of CATActions which execute when the State is Entered into. Also, optionally, CATActions that execute when a parent State Machine is Left.
	/// </summary>
	/// <seealso cref="StateMachine"/>
	[CATegory("State Machine")]
	[CATAllowSubObjects(typeof(CATAction))]
	[CATAllowChildActionTypes(CATActionType.Stop)]
	public class State : CATEventManager
	{
		/// <summary>
		/// States can be defined on the State Machine itself, however, if you'd like to recreate states for multiple machines, you can define a State Machine Template and work with that. Any State you create on this state machine that has a matching name with a state in the Template will override the template defintion for this machine.
		/// </summary>
		public State template;

		/// <summary>
		/// A non-null value marks the state as active. It is set by Enter and cleared by Leave.
		/// </summary>
		private Deferred runDeferred;

		#region --- Template support ---

		[HideInInspector]
		public bool templateDone;

		protected void Awake()
		{
			// templateDone is serialized, so copies made from an already expanded state do not
			// duplicate the template children again.
			if (template != null && template != this && !templateDone)
			{
				for(int i = 0; i < template.transform.childCount; i++)
				{
					Object.Instantiate(template.transform.GetChild(i), transform);
				}
				templateDone = true;
			}
		}
		#endregion

		/// <summary>
		/// Is this state active?
		/// </summary>
		public bool IsActive
		{
			get
			{
				return runDeferred != null;
			}
		}

		/// <summary>
		/// Get a list of the actions that run when this state is Entered. Any child action (that doesn't contain the word 'Stop' is considered a 'Run' action.
		/// </summary>
		public virtual List<CATAction> StartActions
		{
			get
			{
				// An action counts as a start action only when its actionTypes is None and
				// its name lacks "stop". An action with any other type is neither a start nor a
				// stop action unless its type is Stop.
				return FilterChildren<CATAction>(delegate(CATAction action) {
					// By name, debug only
					if (action.name.ToLower().Contains("stop"))
					{
						return false;
					}
					// By settings
					if (action.actionTypes != CATActionType.None)
					{
						return false;
					}
					return true;
				});
			}
		}

		/// <summary>
		/// Get a list of the actions that run when the parent State Machine is Left and this is the 'Current' State. Any child action that has a 'Stop' action type, or contains the word 'Stop' is considered a 'Stop' action.
		/// </summary>
		public List<CATAction> StopActions
		{
			get
			{
				return FilterChildren<CATAction>(delegate(CATAction action) {
					if (action.actionTypes == CATActionType.Stop)
					{
						return true;
					}
					// Name only, for debug
					if (action.name.ToLower().Contains("stop"))
					{
						return true;
					}
					return false;
				});
			}
		}

		/// <summary>
		/// Start actions run before runDeferred is set, so IsActive is still false while they run.
		/// </summary>
		public Deferred Enter(CATContext context)
		{

			// Start 'startActions'
			List<CATAction> actions = StartActions;
			for (int i = 0; i < actions.Count; i++)
			{
				actions[i].Run(context);
			}

			runDeferred = new Deferred();
			return runDeferred;
		}

		public void Leave(CATContext context)
		{
			// Stop rununing 'startActions'
			List<CATAction> actions = StartActions;
			for (int i = 0; i < actions.Count; i++)
			{
				actions[i].Stop();
			}

			// Run stop actions
			actions = StopActions;
			for (int i = 0; i < actions.Count; i++)
			{
				actions[i].Run(context);
			}
			
			// The field is cleared before the callback, so callbacks that re-enter see the state
			// as inactive.
			Deferred temp = runDeferred;
			runDeferred = null;
			if (temp != null)
			{
				temp.Callback(true);
			}
		}

		/// <summary>
		/// Validate that this State is placed under a State Machine.
		/// </summary>
		public override List<ValidationResult> Validate()
		{
			List<ValidationResult> errors = base.Validate();

			// The state machine base is allowed to be not a state machine only to support templates
			if (transform.parent == null || transform.parent.GetComponent<StateMachine>() == null)
			{
				errors.Add(ValidationResult.Warning(this, string.Empty, "Please move this State to be a child of a State Machine."));
			}

			return errors;
		}
	}
}
