using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace EldeVia.CAT
{
	[CATegory("Action")]
	[CATAllowSubObjects]
	public abstract class CATAction : CATComponent
	{
		/// <summary>
		/// Non-null exactly while running; IsRunning depends on this.
		/// </summary>
		protected Deferred runDeferred = null;
		
		/// <summary>
		/// Indicates what the action is doing which is useful for determining order of evaluation with other running actions.
		/// 
		/// Mostly used by CAT States.
		/// </summary>
		public CATActionType actionTypes = 0;
		
		protected CATAction()
		{
			
		}

		#region Runnable
		public virtual bool IsRunning
		{
			get { return runDeferred != null; }
		}
		
		public virtual bool IsContinuous
		{
			get;
			set;
		}
		
		public virtual bool IsInstant
		{
			get { return false; }
		}

		/// <summary>
		/// Run an Action with the specified context.
		/// </summary>
		/// <param name="context">Context.</param>
		public virtual Deferred Run(CATContext context)
		{
			// Already running.
			if(IsRunning)
			{
				return runDeferred;
			}
			
			var targets = context.targets;
			
			runDeferred = new Deferred();
			return runDeferred;
		}
				
		/// <summary>
		/// Stops the Action.
		/// </summary>
		/// <returns><c>true</c>, if stop was run successfully, <c>false</c> otherwise.</returns>
		public virtual bool Stop()
		{
			if(!IsRunning)
			{
				return false;
			}

			var deferred = runDeferred;

			// NOTICE: We need to clear the deferred before we call it since it can run anything!
			// This can cause an issue with deferred state for CAT States that fire other events and cause
			// this to be triggered and stopped multiple times during the same Deferred callback.
			runDeferred = null;

			// Resolves with true for every stop, including a stop caused by OnDisable.
			deferred.Callback(true);
			
			return true;
		}
		
		/// <summary>
		/// Stops the action if it is still running when the component is disabled.
		/// </summary>
		protected virtual void OnDisable()
		{
			// Disabling stops the action, so no deferred is left unresolved.
			if(IsRunning)
			{
				Stop();
			}
		}
		
		#endregion
		
		#region Action Type
		/// <summary>
		/// Determines whether a specific bit is set.
		/// </summary>
		/// <returns><c>true</c> if the specified bit is set; otherwise, <c>false</c>.</returns>
		/// <param name="type">The type to check.</param>
		public bool HasActionType(CATActionType type)
		{
			return ((actionTypes & type) != 0);
		}
		
		/// <summary>
		/// Adds the specified action type.
		/// </summary>
		/// <param name="type">The action type to add.</param>
		public void AddActionType(CATActionType type)
		{
			actionTypes = actionTypes | type;
		}
		
		/// <summary>
		/// Removes the specified action type.
		/// </summary>
		/// <param name="type">The action type to remove.</param>
		public void RemoveActionType(CATActionType type)
		{
			// Clears only the given bits. For example, Move|Look with Look removed leaves Move.
			actionTypes = actionTypes & ~type;
		}
		#endregion
		
		#region Validation
		public override System.Collections.Generic.List<ValidationResult> Validate ()
		{	
			var result = base.Validate();
	
			if(this.transform.parent == null)
			{
				result.Add(ValidationResult.Warning(this, string.Empty, "Please move this Action to be a child of a Game Object that will run it (such as a State Machine, State, or Quest)"));
			}
			return result;
		}
		#endregion
	}
	
	/// <summary>
	/// CAT action that has a revert function and essentially runs continuously.
	/// </summary>
	public abstract class CATRevertOnStopAction : CATAction
	{
		[Tooltip("Revert the effects when this action stops.")]
		public bool revertOnStop = false;

		protected abstract void DoAction(CATContext context);
		protected abstract void Revert();
		
		protected CATRevertOnStopAction() : base()
		{
		}
		
		public override bool IsContinuous
		{
			get { return revertOnStop; }
		}
		
		public override Deferred Run(CATContext context)
		{
			if(IsRunning)
			{
				return base.Run (context);
			}
			
			var retVal = base.Run(context);
            
			// DoAction runs after runDeferred is set, so IsRunning is already true inside it.
			DoAction(context);

			if(!revertOnStop)
			{
				Stop();
			}
			
			return retVal;
		}
		
		public override bool Stop ()
		{
			if(!IsRunning)
			{
				// Not running: base.Stop simply returns false.
				return base.Stop();
			}
			
			if(revertOnStop)
			{
				Revert();
			}
			
			// Runs on every stop, whether or not a revert happened.
			Cleanup();
			
			return base.Stop();
		}

		protected virtual void Cleanup()
		{
			
		}
	}

	/// <summary>
	/// CAT action that always runs instantly.
	/// </summary>
	public abstract class CATInstantAction : CATAction
	{
		protected abstract void DoAction(CATContext context);
		
		protected CATInstantAction() : base()
		{
		}

		public override bool IsInstant { get { return true; } }

		/// <summary>
		/// No IsRunning guard, so a second Run while running does the action again and stops it.
		/// </summary>
		public override Deferred Run(CATContext context)
		{
			var retVal = base.Run(context);
			
			DoAction(context);
			
			Stop();
			
			return retVal;
		}
	}
	
	/// <summary>
	/// CAT action that provides coroutine support for its DoAction method.
	/// </summary>
	public abstract class CATYieldAction : CATAction
	{
		protected abstract IEnumerator DoAction(CATContext context);
		
		protected CATYieldAction() : base()
		{
		}
		
		public override Deferred Run(CATContext context)
		{
			if(IsRunning)
			{
				return base.Run (context);
			}
			
			var retVal = base.Run(context);
			
			// The coroutine belongs to this MonoBehaviour; disabling it stops the coroutine, and
			// OnDisable stops the action.
			StartCoroutine(RunCoroutine(context));
			
			return retVal;
		}
		
		IEnumerator RunCoroutine(CATContext context)
		{
			// Waits for the whole nested enumerator before the action is stopped.
			yield return DoAction(context);
            
            Stop();
		}
	}
}
