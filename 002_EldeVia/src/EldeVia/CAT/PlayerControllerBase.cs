using UnityEngine;
using System.Collections.Generic;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
	/// <summary>
	/// Action for performing various preset behaviours on an addressed GameObject.
	/// </summary>
	public abstract class PlayerControllerBase : CATAction
	{
		/// <summary>
		/// Walking Speed multiplier for forces acting on the player while walking.
		/// </summary>
		[Tooltip("Walking Speed multiplier for forces acting on the player while walking.")]
		public FloatValue walkSpeed = new FloatValue(1f);

		/// <summary>
		/// Running Speed multiplier for forces acting on the player while running.
		/// </summary>
		[Tooltip("Running Speed multiplier for forces acting on the player while running.")]
		public FloatValue runSpeed = new FloatValue(2f);

		/// <summary>
		/// Turn speed multiplier.
		/// </summary>
		[Tooltip("Turn speed multiplier.")]
		public FloatValue turnSpeed = new FloatValue(1f);

		/// <summary>
		/// How much control will be retained while jumping.
		/// </summary>
		[Tooltip("How much control will be retained while jumping.")]
		[Range(0f,1f)]
		public float jumpControl = 1f;

		/// <summary>
		/// Target with animator used to animating the player object.
		/// </summary>
		[Header("Animation")]
		public CATarget animationTarget;

		/// <summary>
		/// Parameter name which controls the playback state of walking animations.
		/// </summary>
		public StringValue walkingParameterName;

		/// <summary>
		/// Parameter name which controls the playback state of strafing animations.
		/// </summary>
		public StringValue strafingParameterName;

		/// <summary>
		/// Replaced on every fresh Run; Stop unsubscribes each entry and clears the list.
		/// </summary>
		protected List<EventSubscription> subscriptions = new List<EventSubscription>();

		private Animator animator;
		private AnimatorControllerParameter walkingParameter;
		private AnimatorControllerParameter strafingParameter;

		protected GameObject playerObject;
		protected CATContext cachedContext;

		protected bool running;
		protected Vector3 currentVelocity;
		protected float walkInput;
		protected float strafeInput;
		protected float turnInput;

		private CATEventManager eventManager;

		/// <summary>
		/// Default constructor.
		/// </summary>
		protected PlayerControllerBase() {}

		///----------------------------------------------------------------------------------
		/// PROPERTIES
		///----------------------------------------------------------------------------------

		/// <summary>
		/// Action is continuous, meaning it runs repeatedly until manually stopped.
		/// </summary>
		public override bool IsContinuous { get { return true; } }

		/// <summary>
		/// Gets current speed value based on whether or not the player is running.
		/// </summary>
		protected float currentSpeed 
		{ 
			// Read each time it is used, so a referenced speed value can change while the action
			// runs.
			get 
			{ 
				return (running 
					? runSpeed.GetValue(cachedContext)
					: walkSpeed.GetValue(cachedContext)); 
			} 
		}

		///----------------------------------------------------------------------------------
		/// PUBLIC
		///----------------------------------------------------------------------------------

		/// <summary>
		/// Runs the action.
		/// </summary>
		/// <param name="context">CATContext in which the action is running.</param>
		public override Deferred Run(CATContext context)
		{
			// We're already running, just return
			if (IsRunning) return base.Run(context);

			// Base Run sets the running state before anything else; callers test IsRunning to skip
			// setup on repeat runs.
			Deferred r = base.Run(context);

			// Subclasses read playerObject right after base.Run, so it must be resolved here
			// before returning.
			GetPlayerObjectReference();

			cachedContext = context;
			// May be null; Walk and Strafe then skip firing their animation events.
			eventManager = cachedContext.owner.GetComponent<CATEventManager>();

			// Assumes the owner has a StateMachine; without one the Subscribe calls throw.
			StateMachine sm = context.owner.GetComponent<StateMachine>();
			subscriptions = new List<EventSubscription>();
			subscriptions.Add(sm.Subscribe("OnWalk", Walk));
			subscriptions.Add(sm.Subscribe("OnRun", Run));
			subscriptions.Add(sm.Subscribe("OnStrafe", Strafe));
			subscriptions.Add(sm.Subscribe("OnTurn", Turn));

			// If the animation target or its Animator is missing, animation is skipped and
			// movement still works.
			GameObject animTarget = animationTarget.First(context);

			if (animTarget != null)
			{
				animator = animTarget.GetComponent<Animator>();
			}

			if (animator != null)
			{
				// A parameter name not found on the Animator leaves that animation unsubscribed,
				// so SetAnimationValue never sees a null parameter.
				if ((walkingParameter = GetParameter(walkingParameterName.GetValue(context), animator)) != null)
				{
					subscriptions.Add(sm.Subscribe("Walking", WalkAnimation));
				}

				if ((strafingParameter = GetParameter(strafingParameterName.GetValue(context), animator)) != null)
				{
					subscriptions.Add(sm.Subscribe("Strafing", StrafeAnimation));
				}
			}

			return r;
		}

		/// <summary>
		/// Stops the action.
		/// </summary>
		public override bool Stop()
		{
			// Stopping twice is a no-op that returns false.
			if (!IsRunning) return false;

			foreach (EventSubscription evt in subscriptions)
			{
				evt.Unsubscribe();
			}

			subscriptions.Clear();

			return base.Stop();
		}

		///----------------------------------------------------------------------------------
		/// CALLBACKS
		///----------------------------------------------------------------------------------

		/// <summary>
		/// Finds a reference to the player object with the player tag, or if no such object exists, with the name Player.
		/// </summary>
		protected void GetPlayerObjectReference()
		{
			// The tag lookup wins; the name lookup is used only when no object carries the Player
			// tag. Both may fail and leave playerObject null.
			playerObject = GameObject.FindGameObjectWithTag("Player");
			if (playerObject == null)
			{
				playerObject = GameObject.Find("Player");
			}
		}

		/// <summary>
		/// Called when walk event is received.
		/// </summary>
		/// <param name="evt">CATEvent object containing custom event data.</param>
		protected void Walk(CATEvent evt)
		{
			// Event data must be a boxed float; any other type throws on the cast.
			walkInput = (float)evt.data;

			// Reports the absolute x velocity from the previous frame as the walking amount.
			if (eventManager != null)
				eventManager.FireEvent("Walking", Mathf.Abs(currentVelocity.x));
		}

		/// <summary>
		/// Called when run event is received.
		/// </summary>
		/// <param name="evt">CATEvent object containing custom event data.</param>
		protected void Run(CATEvent evt)
		{
			// Any nonzero input, negative included, switches to run speed.
			float inputValue = (float)evt.data;
			if (inputValue == 0f)
			{
				running = false;
			}
			else
			{
				running = true;
			}
		}

		/// <summary>
		/// Called when strafe event is received.
		/// </summary>
		/// <param name="evt">CATEvent object containing custom event data.</param>
		protected void Strafe(CATEvent evt)
		{
			strafeInput = (float)evt.data;
			// Strafing reports absolute z velocity, unlike Walk, which uses x.
			if (eventManager != null)
				eventManager.FireEvent("Strafing", Mathf.Abs(currentVelocity.z));
		}

		/// <summary>
		/// Called when turn event is received.
		/// </summary>
		/// <param name="evt">CATEvent object containing custom event data.</param>
		protected void Turn(CATEvent evt)
		{
			turnInput = (float)evt.data;

			// Rotation is applied once per event, not per frame, so the turn amount depends on how
			// often OnTurn fires.
			playerObject.transform.Rotate(playerObject.transform.up, turnInput * turnSpeed.GetValue(cachedContext));
		}

		///----------------------------------------------------------------------------------
		/// VALIDATION
		///----------------------------------------------------------------------------------

		/// <summary>
		/// Validates all required fields are populated with relevant settings.
		/// </summary>
		/// <returns>List of all validation failures.</returns>
		public override List<ValidationResult> Validate()
		{
			List<ValidationResult> results = base.Validate();

			results.AddRange(ValidateField("walkSpeed"));
			results.AddRange(ValidateField("runSpeed"));

			// Referenced values are only known at runtime, so only literal zero speeds produce a
			// warning.
			if (!walkSpeed.IsReference && walkSpeed.value == 0)
			{
				results.Add(ValidationResult.Warning(this, "walkSpeed", "Walk speed is set to zero, player will not be able to move while walking."));
			}

			if (!runSpeed.IsReference && runSpeed.value == 0)
			{
				results.Add(ValidationResult.Warning(this, "runSpeed", "Run speed is set to zero, player will not be able to move while running."));
			}

			return results;
		}

		///----------------------------------------------------------------------------------
		/// ANIMATION
		///----------------------------------------------------------------------------------

		protected AnimatorControllerParameter GetParameter(string paramName, Animator animator)
		{
			// Linear search by exact, case-sensitive name; the first match wins and null means not
			// found.
			foreach (AnimatorControllerParameter param in animator.parameters)
			{
				if (param.name == paramName) return param;
			}

			return null;
		}

		protected void WalkAnimation(CATEvent evt)
		{
			SetAnimationValue(walkingParameter, evt.data);
		}

		protected void StrafeAnimation(CATEvent evt)
		{
			SetAnimationValue(strafingParameter, evt.data);
		}

		protected void SetAnimationValue(AnimatorControllerParameter parameter, object data)
		{
			switch(parameter.type)
			{
				case AnimatorControllerParameterType.Bool:
				
					// Expects float data; any nonzero value sets the bool true.
					animator.SetBool(parameter.name, ((float)data != 0f));
					break;

				case AnimatorControllerParameterType.Float:

					animator.SetFloat(parameter.name, (float)data);
					break;
	
				case AnimatorControllerParameterType.Int:
					
					// Accepts a boxed int as is; a boxed float is truncated to int.
					animator.SetInteger(parameter.name, data is int ? (int)data : (int)(float)data);
					break;

				case AnimatorControllerParameterType.Trigger:
					
					// Triggers ignore the data and fire on every event received.
					animator.SetTrigger(parameter.name);
					break;
			}
		}
	}
}
