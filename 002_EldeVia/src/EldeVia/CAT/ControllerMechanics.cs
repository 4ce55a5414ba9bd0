/*
 * Three actions drive player behaviour from controller events. ControllerAnimationAction
 * subscribes to one input event on the owner's StateMachine and writes each event's value into a
 * named Animator parameter. JumpController finds the object tagged or named Player, turns "OnJump"
 * events into jumps through whichever of CharacterController, Rigidbody or Rigidbody2D the player
 * has, counts jumps for multi-jump, and reports motion through the owner's CATEventManager.
 * NavMeshController steers the player's NavMeshAgent from walk, run, strafe and turn events. Each
 * action fills its EventSubscription list in Run, empties it in Stop, and resolves its Animator
 * parameters by name once per Run.
 */
using UnityEngine;
using System.Collections.Generic;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
    /// <summary>
    /// Mirrors one controller input event into an Animator parameter. revertOnStop switches the
    /// action between continuous and instant, and Stop resets the parameter to its default only
    /// when that flag is set.
    /// </summary>
    [CATegory("Action/Player")]
    [CATDescription("Connects an animation parameter to a controller event.","controllerEventType: Event to listen for on the controller.","animationTarget: The object which will be animating.","parameterName: The animation parameter name.","revertOnStop: If true, the parameter will be set back to its initial value when this action is stopped.")]
    public class ControllerAnimationAction : CATAction
    {
        [Tooltip("Event to listen for on the controller.")]
        public InputEventType controllerEventType;
        [Tooltip("The object which will be animating.")]
        public CATarget animationTarget;
        [Tooltip("The animation parameter name.")]
        public StringValue parameterName;

        [Tooltip("If true, the parameter will be set back to its initial value when this action is stopped.")]
        public bool revertOnStop;

        /// <summary>
        /// Subscriptions made in Run. Stop unsubscribes and clears them, so a second Stop finds
        /// nothing left to unsubscribe.
        /// </summary>
        List<EventSubscription> subscriptions = new List<EventSubscription>();
        /// <summary>
        /// The Animator and parameter are resolved in Run and read by SetValue on every event. Stop
        /// sets both back to null.
        /// </summary>
        UnityEngine.Animator anim;
        AnimatorControllerParameter param;
        
        public override bool IsContinuous { get => revertOnStop; }
        public override bool IsInstant { get => !revertOnStop; }

        public override Deferred Run(CATContext context)
        {
            // A second Run while already running only defers to the base, so the event
            // subscription is never made twice.
            if(IsRunning) {return base.Run(context);}
            var toReturn = base.Run(context);
            
            // Only the first resolved target is used, even if the target yields several objects.
            var obj = animationTarget.First(context);
            if(obj != null)
            {
                anim = obj.GetComponent<UnityEngine.Animator>();
            }

            // Because || short-circuits, the parameter lookup runs only when an Animator was
            // found. A missing Animator or an unknown parameter name stops the action at once,
            // before any subscription exists.
            if(anim == null || (param = GetParameter(parameterName.GetValue(context), anim)) == null)
            {
                Stop();
                return toReturn;
            }

            var st = context.owner.GetComponent<StateMachine>();
            // A fresh list replaces any earlier one on each new start.
            subscriptions = new List<EventSubscription>();
            // The event name is the enum member's name as text. The state machine is taken from
            // the context owner, not from the animation target.
            subscriptions.Add(st.Subscribe(controllerEventType.ToString(),SetValue));
            return toReturn;
        }

        /// <summary>
        /// Converts the event payload, which must be a boxed float or the cast throws, to the
        /// parameter's type. Bool is true for any non-zero value, Int truncates toward zero (2.7
        /// becomes 2, -1.5 becomes -1), and Trigger fires whatever the value.
        /// </summary>
        public void SetValue(CATEvent evt)
        {
            switch(param.type)
            {
                case AnimatorControllerParameterType.Bool:
                    anim.SetBool(param.name, (float)evt.data != 0);
                    break;
                case AnimatorControllerParameterType.Float:
                    anim.SetFloat(param.name,((float)evt.data));
                    break;
                case AnimatorControllerParameterType.Int:
                    anim.SetInteger(param.name,((int)(float)evt.data));
                    break;
                case AnimatorControllerParameterType.Trigger:
                    anim.SetTrigger(param.name);
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Linear scan of the Animator's parameters. It returns the first one whose name is exactly
        /// equal under case-sensitive comparison, or null when none matches.
        /// </summary>
        private AnimatorControllerParameter GetParameter(string paramName, UnityEngine.Animator animator)
        {
            foreach (UnityEngine.AnimatorControllerParameter param in animator.parameters)
            {
                if (param.name == paramName)
                {
                    return param;
                }
            }
            return null;
        }

        /// <summary>
        /// Unsubscribes, optionally restores the parameter, then drops the cached Animator and
        /// parameter so that a later Run resolves them again.
        /// </summary>
        public override bool Stop()
        {

            if(subscriptions != null)
            {
                foreach(var subscription in subscriptions)
                {
                    subscription.Unsubscribe();
                }
                subscriptions.Clear();
            }

            // Triggers have no stored default, so only Bool, Float and Int parameters are
            // restored.
            if(revertOnStop)
            {
                // Either may be null here when Run stopped early because the Animator or parameter
                // lookup failed.
                if(anim != null && param != null)
                {
                    switch(param.type)
                    {
                        case AnimatorControllerParameterType.Bool:
                            anim.SetBool(param.name, param.defaultBool);
                            break;
                        case AnimatorControllerParameterType.Float:
                            anim.SetFloat(param.name,param.defaultFloat);
                            break;
                        case AnimatorControllerParameterType.Int:
                            anim.SetInteger(param.name,param.defaultInt);
                            break;
                        default:
                            break;
                    }
                }
            }
            
            this.anim = null;
            this.param = null;
            
            return base.Stop();
        }

        public override System.Collections.Generic.List<ValidationResult> Validate()
        {
            var results = base.Validate();
            results.AddRange(ValidateField("animationTarget"));
            results.AddRange(ValidateField("parameterName"));
            return results;
        }
    }

    /// <summary>
    /// Turns "OnJump" input into jumps and tracks how many jumps have been used since the last
    /// landing. numberOfJumpsAllowed caps that count, so a value of 2 allows one jump from the
    /// ground and one more in the air.
    /// </summary>
    [CATegory("Action/Player")]
    [CATDescription("Adds jump player controller behaviour.", "groundTag: GameObject tag to be used for detecting grounded state. If blank tags will be ignored.",
    "jumpDirection: The direction of the jump.", "jumpForce: The amount of force to apply when jumping.","numberOfJumpsAllowed: How many jumps does the player get (1 is typical, 2 is double jump, 3 for triple jumps, etc).",
    "animationTarget: Object to play animations on.","jumpingParameterName: Animation parameter for starting a jump.","groundedParameterName: Animation parameter for landing on the ground.",
    "jumpSound: Sound to play on jump started","inAirJumpSound: Sound to play for second or higher jump while in air.","landSound: Sound to play on landing.")]
    public class JumpController : CATAction
    {
        [UnityEngine.Tooltip("GameObject tag to be used for detecting grounded state. If blank tags will be ignored.")]
        public StringValue groundTag;

        [UnityEngine.Tooltip("The direction of the jump.")]
        public Vector3Value jumpDirection = new Vector3Value(Vector3.up);

        [UnityEngine.Tooltip("The amount of force to apply when jumping")]
        public FloatValue jumpForce = new FloatValue(1f);

        [UnityEngine.Tooltip("How many jumps does the player get (1 is typical, 2 is double jump, 3 for triple jumps, etc).")]
        public IntegerValue numberOfJumpsAllowed = new IntegerValue(1);

        [UnityEngine.Header("Animation")]
        [UnityEngine.Tooltip("Object to play animations on.")]
        public CATarget animationTarget;

        [Tooltip("Animation parameter for starting a jump.")]
        public StringValue jumpingParameterName;
        [UnityEngine.Tooltip("Animation parameter for landing on the ground.")]
        public StringValue groundedParameterName;

        [UnityEngine.Header("Sound")]
        [UnityEngine.Tooltip("Sound to play on jump started")]
        public AudioClipValue jumpSound;

        [UnityEngine.Tooltip("Sound to play for second or higher jump while in air.")]
        public AudioClipValue inAirJumpSound;

        [UnityEngine.Tooltip("Sound to play on landing.")]
        public AudioClipValue landSound;

        /// <summary>
        /// Movement bodies found on the player in Run. Jump uses the first one present, in the
        /// order CharacterController, Rigidbody, Rigidbody2D.
        /// </summary>
        Rigidbody playerRigidBody;
        Rigidbody2D playerRigidBody2d;
        CharacterController controller;
        PlayerGrounded playerGrounded;
        /// <summary>
        /// Only the y component is ever changed, so the CharacterController path moves the player
        /// vertically only.
        /// </summary>
        private Vector3 moveDirection = Vector3.zero;

        Animator animator;
        private AnimatorControllerParameter jumpingParameter;
        private AnimatorControllerParameter groundedParameter;
        
        /// <summary>
        /// Context from the last Run. Event handlers and Update use it to evaluate values outside
        /// Run.
        /// </summary>
        CATContext cachedContext;
        CATEventManager eventManager;

        List<EventSubscription> subscriptions = new List<EventSubscription>();
        
        /// <summary>
        /// Set by Jump on the CharacterController path. Update keeps applying the jump speed while
        /// it is set and clears it once the controller has left the ground.
        /// </summary>
        bool jumpframe;

        /// <summary>
        /// Small downward speed used while grounded, so each Move still pushes into the ground and
        /// isGrounded stays true.
        /// </summary>
        const float minMove = -0.0001f;

        /// <summary>
        /// Last vertical velocity reported by FixedUpdate. It is shared by the 3D and 2D branches,
        /// and an event fires only when the value changes.
        /// </summary>
        float cachedVelocityY;

        /// <summary>
        /// Jumps used since the last landing. It is reset by Run, by OnLand, and by Jump when the
        /// CharacterController reports grounded.
        /// </summary>
        int currentJumps = 0;

        AudioSource soundSource;

        public override bool IsContinuous => true;

        public override Deferred Run(CATContext context)
        {
            if(IsRunning) {return base.Run(context);}
            var toReturn = base.Run(context);
            
            // The player is found by tag first, then by object name. If neither exists, no bodies
            // are cached and Jump finds nothing to move.
            var player = GameObject.FindGameObjectWithTag("Player");
            if(player == null)
            {
                player = GameObject.Find("Player");
            }

            // The event manager comes from the context owner, not from the player. OnLand, Jump
            // and FixedUpdate send their events through it.
            eventManager = context.owner.GetComponent<CATEventManager>();

            if(player != null)
            {
                playerRigidBody = player.GetComponent<Rigidbody>();
                playerRigidBody2d = player.GetComponent<Rigidbody2D>();
                controller = player.GetComponent<CharacterController>();

                // OnLand is handed to PlayerGrounded as its landing callback, together with the
                // ground tag and the event manager.
                playerGrounded = player.GetOrAddComponent<PlayerGrounded>();
                playerGrounded.Setup(groundTag.GetValue(context), null, OnLand, eventManager);

                // An AudioSource anywhere under the player is reused. Only when none exists is one
                // added to the player itself.
                soundSource = player.GetComponentInChildren<AudioSource>();
                if(soundSource == null)
                {
                    soundSource = player.GetOrAddComponent<AudioSource>();
                }
            }

            // Each new start restores the full jump allowance.
            currentJumps = 0;

            cachedContext = context;

            var st = context.owner.GetComponent<StateMachine>();

            var obj = animationTarget.First(context);
            if(obj != null)
            {
                animator = obj.GetComponent<UnityEngine.Animator>();

            }

            // Animation handlers are subscribed only when their parameter exists, so JumpAnimation
            // and GroundedAnimation use the parameter without a null check. "Jumping" matches the
            // event name FixedUpdate fires.
            if(animator != null)
            {
                if((jumpingParameter = GetParameter(jumpingParameterName.GetValue(context), animator)) != null)
                {
                    subscriptions.Add(st.Subscribe("Jumping",JumpAnimation));
                }

                if((groundedParameter = GetParameter(groundedParameterName.GetValue(context), animator)) != null)
                {
                    subscriptions.Add(st.Subscribe("Grounded",GroundedAnimation));
                }
            }

            // The jump handler is subscribed regardless of the animation setup.
            subscriptions.Add(st.Subscribe("OnJump",Jump));
            return toReturn;
        }

        public override bool Stop()
        {
            // Stopping an action that is not running returns false and leaves the subscriptions
            // alone.
            if(!IsRunning) { return false;}
            

            if(subscriptions != null)
            {
                foreach(var subscription in subscriptions)
                {
                    subscription.Unsubscribe();
                }
                subscriptions.Clear();
            }

            return base.Stop();
        }

        public override System.Collections.Generic.List<ValidationResult> Validate()
        {
            var results= base.Validate();
            results.AddRange(ValidateField("groundTag"));

            results.AddRange(ValidateField("jumpDirection"));
            // Zero values are warned about only when set directly, because a referenced value is
            // known only at run time.
            if(!jumpDirection.IsReference && jumpDirection.value == Vector3.zero)
            {
                results.Add(ValidationResult.Warning(this, "jumpDirection", "Jump direction is set to zero, player will not be able to jump."));
            }

            results.AddRange(ValidateField("jumpForce"));
            if(!jumpForce.IsReference && jumpForce.value == 0f)
            {
                results.Add(ValidationResult.Warning(this, "jumpForce", "Jump force is set to zero, player will not be able to jump."));
            }

            results.AddRange(ValidateField("numberOfJumpsAllowed"));
            if(!numberOfJumpsAllowed.IsReference && numberOfJumpsAllowed.value == 0)
            {
                results.Add(ValidationResult.Warning(this, "numberOfJumpsAllowed", "Allowed jumps is set to zero, player will not be able to jump."));
            }

            results.AddRange(ValidateField("animationTarget"));
            results.AddRange(ValidateField("jumpingParameterName"));
            results.AddRange(ValidateField("groundedParameterName"));
            
            results.AddRange(ValidateField("jumpSound"));
            results.AddRange(ValidateField("inAirJumpSound"));
            results.AddRange(ValidateField("landSound"));

            return results;
        }

        /// <summary>
        /// Returns the first parameter whose name matches exactly, or null when none does.
        /// </summary>
        protected AnimatorControllerParameter GetParameter(string paramName, UnityEngine.Animator animator)
        {
            foreach (AnimatorControllerParameter param in animator.parameters)
            {
                if (param.name == paramName)
                {
                    return param;
                }
            }
            return null;
        }

        /// <summary>
        /// Landing callback. It restores the full jump allowance and announces "Landed" before
        /// playing the landing clip once, without looping.
        /// </summary>
        void OnLand()
        {
            currentJumps = 0;

            eventManager.FireEvent("Landed",null);

            if(soundSource != null)
            {
                var clip = landSound.GetValue(cachedContext);
                if(clip != null)
                {
                    soundSource.clip = clip;
                    soundSource.loop = false;
                    soundSource.Play();
                }
            }
        }
        
        /// <summary>
        /// Both animation handlers expect a boxed float payload.
        /// </summary>
        protected void JumpAnimation(CATEvent evt)
        {
            SetAnimationValue(jumpingParameter, (float)evt.data);
        }

        protected void GroundedAnimation(CATEvent evt)
        {
            SetAnimationValue(groundedParameter, (float)evt.data);
        }

        /// <summary>
        /// Writes a float into a parameter of any type. A non-zero value means true for Bool, Int
        /// truncates toward zero, and Trigger ignores the value.
        /// </summary>
        protected void SetAnimationValue(AnimatorControllerParameter parameter, float data)
        {
            switch(parameter.type)
            {
                case AnimatorControllerParameterType.Bool:
                animator.SetBool(parameter.name, data != 0);
                break;
                case AnimatorControllerParameterType.Float:
                animator.SetFloat(parameter.name, data);
                break;
                case AnimatorControllerParameterType.Int:
                animator.SetInteger(parameter.name, (int)data);
                break;
                case AnimatorControllerParameterType.Trigger:
                animator.SetTrigger(parameter.name);
                break;
                default:
                break;
            }
        }

        /// <summary>
        /// Handles "OnJump"; a zero payload is ignored. Example with numberOfJumpsAllowed 2: the
        /// first press moves currentJumps from 0 to 1, plays jumpSound and fires JumpStarted. The
        /// second press moves it to 2 and plays inAirJumpSound. A third press applies no force
        /// until a landing resets the count.
        /// </summary>
        private void Jump(CATEvent evt)
        {
            var input = (float)evt.data;
            if(input == 0)
            {
                return;
            }
            
            var dir = jumpDirection.GetValue(cachedContext);
            var force = jumpForce.GetValue(cachedContext);
            var maxJumps = numberOfJumpsAllowed.GetValue(cachedContext);

            // The CharacterController path does not rely on OnLand alone: being grounded at the
            // moment of the press restarts the count.
            if(controller != null && controller.isGrounded)
            {
                currentJumps = 0;
            }

            // Remembered so that JumpStarted fires only on the 0 to 1 transition, the jump that
            // leaves the ground.
            int jumpsBefore = currentJumps;
            if(currentJumps < maxJumps)
            {
                if(controller != null)
                {
                    // For the CharacterController, the jump speed is applied in Update, not here.
                    currentJumps++;
                    jumpframe = true;
                }
                else if(playerRigidBody != null)
                {
                    currentJumps++;
                    // Vertical velocity is zeroed first, so every jump reaches the same speed
                    // whether the player was rising or falling. VelocityChange ignores mass, so
                    // direction 0,1,0 with force 5 gives an upward speed of exactly 5.
                    playerRigidBody.velocity = new Vector3(playerRigidBody.velocity.x, 0, playerRigidBody.velocity.z);
                    playerRigidBody.AddForce(dir * force, ForceMode.VelocityChange);
                }
                else if(playerRigidBody2d != null)
                {
                    currentJumps++;
                    // The 2D body uses an impulse, so the resulting speed is divided by the body's
                    // mass. The Vector3 direction loses its z component when converted to a
                    // Vector2.
                    playerRigidBody2d.velocity = new Vector2(playerRigidBody2d.velocity.x, 0);
                    playerRigidBody2d.AddForce(dir * force, ForceMode2D.Impulse);
                }
                else
                {
                    Debug.Log("No thing!");
                }
            }

            if(soundSource != null)
            {
                AudioClip clip = null;
                // A count of 1 selects jumpSound; every other count selects inAirJumpSound.
                if(currentJumps == 1)
                {
                    clip = jumpSound.GetValue(cachedContext);
                }
                else
                {
                    clip = inAirJumpSound.GetValue(cachedContext);
                }

                if(clip != null)
                {
                    soundSource.clip = clip;
                    soundSource.loop = false;
                    soundSource.Play();
                }
            }
            
            if(eventManager != null && jumpsBefore == 0 && currentJumps == 1)
            {
                eventManager.FireEvent("JumpStarted", null);
            }
        }

        /// <summary>
        /// Reports vertical motion as "Jumping" on the event manager, and only when the speed
        /// differs from the last reported one. A body at rest therefore sends nothing each step.
        /// </summary>
        void FixedUpdate()
        {
            if(eventManager != null)
            {
                // 3D: sends the upward speed while rising and 0 at any other speed.
                if(playerRigidBody != null)
                {
                    if(cachedVelocityY != playerRigidBody.velocity.y)
                    {
                        if(playerRigidBody.velocity.y > 0)
                        {
                            eventManager.FireEvent("Jumping", playerRigidBody.velocity.y);
                        }
                        else if(playerRigidBody.velocity.y <= 0)
                        {
                            eventManager.FireEvent("Jumping", 0f);
                        }
                        cachedVelocityY = playerRigidBody.velocity.y;
                    }
                }

                // 2D: sends the upward speed while rising. It sends 0 only when the velocity has
                // not risen above the previous value, and the cached value is updated either way.
                if(playerRigidBody2d != null)
                {
                    if(cachedVelocityY != playerRigidBody2d.velocity.y)
                    {
                        if(playerRigidBody2d.velocity.y > 0)
                        {
                            eventManager.FireEvent("Jumping",playerRigidBody2d.velocity.y);
                        }
                        else if(playerRigidBody2d.velocity.y <= cachedVelocityY)
                        {
                            eventManager.FireEvent("Jumping",0f);
                        }
                        cachedVelocityY = playerRigidBody2d.velocity.y;
                    }
                }
            }
        }

        /// <summary>
        /// Moves the CharacterController each frame. While jumpframe is set, vertical speed is held
        /// at jumpForce; once airborne, gravity is added per frame; on the ground a tiny downward
        /// speed is kept. Example with jumpForce 5, gravity -9.81 and 0.02 s frames: each airborne
        /// frame subtracts about 0.196, so the rise stops after roughly 25 frames.
        /// </summary>
        void Update()
        {
            if(controller == null){return;}
            
            if(jumpframe)
            {
                moveDirection.y = jumpForce.GetValue(cachedContext);
                // jumpframe stays set while the controller is still grounded, so the jump speed
                // keeps being applied until Move actually lifts it off.
                if(!controller.isGrounded)
                {
                    jumpframe = false;
                }
            }
            else if(!controller.isGrounded)
            {
                moveDirection.y += Physics.gravity.y * Time.deltaTime;
            }
            else
            {
                
                moveDirection.y = minMove;
            }
            
            controller.Move(moveDirection * Time.deltaTime);
        }
    }

    /// <summary>
    /// Steers the player's NavMeshAgent. Walk input sends it toward the point under the mouse, run
    /// input switches its speed, strafe input nudges it sideways, and turn input rotates the
    /// player.
    /// </summary>
    [CATegory("Action/Player")]
    [CATDescription("Adds Nav Mesh controller behaviour.", "walkSpeed: Nav Mesh speed while walking.",
    "runSpeed: Nav Mesh speed while running.")]
    public class NavMeshController : CATAction
    {
        [Tooltip("Nav Mesh speed while walking.")]
        public FloatValue walkSpeed = new FloatValue(1f);
        [Tooltip("Nav Mesh speed while running.")]
        public FloatValue runSpeed = new FloatValue(2f);

        [Header("Animation")]
        public CATarget animationTarget;

        public StringValue walkingParameterName;
        public StringValue strafingParameterName;

        Animator animator;
        private AnimatorControllerParameter walkingParameter;
        private AnimatorControllerParameter strafingParameter;
        
        UnityEngine.AI.NavMeshAgent agent;
        protected float currentSpeed;

        protected Vector3 currentVelocity;

        /// <summary>
        /// walkInput is the last walk payload received by Walk.
        /// </summary>
        protected float walkInput;
        protected float strafeInput;
        protected float turnInput;
        /// <summary>
        /// True until the first Walk or Run event, and again after a Stopped event. While it is
        /// true, Update sends no animation values.
        /// </summary>
        protected bool stoppedMoving = true;

        GameObject playerObject;
        List<EventSubscription> subscriptions = new List<EventSubscription>();
        CATContext cachedContext;
        CATEventManager eventManager;

        public override bool IsContinuous => true;

        public override Deferred Run(CATContext context)
        {
            if(IsRunning) {return base.Run(context);}
            var toReturn = base.Run(context);
            
            // The player is looked up by tag, then by name, and the agent is read from it.
            playerObject = GameObject.FindGameObjectWithTag("Player");
            if(playerObject == null)
            {
                playerObject = GameObject.Find("Player");
            }

            agent = playerObject.GetComponent<UnityEngine.AI.NavMeshAgent>();

            // Each start begins at walk speed.
            currentSpeed = walkSpeed.GetValue(context);
            agent.speed = currentSpeed;
            cachedContext = context;
            eventManager = cachedContext.owner.GetComponent<CATEventManager>();
            
            var st = context.owner.GetComponent<StateMachine>();

            subscriptions = new List<EventSubscription>();
            subscriptions.Add(st.Subscribe("OnWalk",Walk));
            // Run here binds the CATEvent overload defined below as the speed handler, not the
            // action's own Run.
            subscriptions.Add(st.Subscribe("OnRun",Run));
            subscriptions.Add(st.Subscribe("OnStrafe",Strafe));
            subscriptions.Add(st.Subscribe("OnTurn",Turn));

            var obj = animationTarget.First(context);
            if(obj != null)
            {
                animator = obj.GetComponent<UnityEngine.Animator>();
                
            }

            if(animator != null)
            {
                if((walkingParameter = GetParameter(walkingParameterName.GetValue(context), animator)) != null)
                {
                    // Stopped is subscribed only together with the walking parameter, because
                    // StoppedMoving writes to that parameter and Update, which fires Stopped, also
                    // requires it.
                    subscriptions.Add(st.Subscribe("Walking",WalkAnimation));
                    subscriptions.Add(st.Subscribe("Stopped",StoppedMoving));
                }

                if((strafingParameter = GetParameter(strafingParameterName.GetValue(context), animator)) != null)
                {
                    subscriptions.Add(st.Subscribe("Strafing",StrafeAnimation));
                }
            }
            return toReturn;
        }

        public override bool Stop()
        {
            // When the action is not running there is nothing to unsubscribe, so it returns false.
            if(!IsRunning) { return false;}
            
            foreach(var subscription in subscriptions)
            {
                subscription.Unsubscribe();
            }
            subscriptions.Clear();
            return base.Stop();
        }

        public override System.Collections.Generic.List<ValidationResult> Validate()
        {
            var results = base.Validate();
            results.AddRange(ValidateField("walkSpeed"));
            results.AddRange(ValidateField("runSpeed"));

            if(!walkSpeed.IsReference && walkSpeed.value == 0)
            {
                results.Add(ValidationResult.Warning(this, "walkSpeed", "Walk speed is set to zero, player will not be able to move while walking."));
            }
            if(!runSpeed.IsReference && runSpeed.value == 0)
            {
                results.Add(ValidationResult.Warning(this, "runSpeed", "Run speed is set to zero, player will not be able to move while running."));
            }

            return results;
        }

        protected AnimatorControllerParameter GetParameter(string paramName, UnityEngine.Animator animator)
        {
            foreach (AnimatorControllerParameter param in animator.parameters)
            {
                if (param.name == paramName)
                {
                    return param;
                }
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

        /// <summary>
        /// Unboxes the payload as a float for every type except Trigger, so callers must pass a
        /// boxed float.
        /// </summary>
        protected void SetAnimationValue(AnimatorControllerParameter parameter, object data)
        {
            switch(parameter.type)
            {
                case AnimatorControllerParameterType.Bool:
                animator.SetBool(parameter.name, (float)data != 0);
                break;
                case AnimatorControllerParameterType.Float:
                animator.SetFloat(parameter.name, (float)data);
                break;
                case AnimatorControllerParameterType.Int:
                animator.SetInteger(parameter.name, (int)(float)data);
                break;
                case AnimatorControllerParameterType.Trigger:
                animator.SetTrigger(parameter.name);
                break;
                default:
                break;
            }
        }

        /// <summary>
        /// Casts a ray from the main camera through the mouse position and sends the agent to the
        /// first collider hit. If nothing is hit, the destination stays as it was, but moving is
        /// still flagged and walkInput is still updated.
        /// </summary>
        void Walk(CATEvent evt)
        {
            RaycastHit hit;
            Ray ray = UnityEngine.Camera.main.ScreenPointToRay(UnityEngine.Input.mousePosition);
            stoppedMoving = false;
            if(Physics.Raycast(ray, out hit))
            {
                agent.SetDestination(hit.point);
            }

            walkInput = (float)evt.data;

            if(eventManager != null)
            {
                // The Walking value is the agent's configured speed, not its current velocity;
                // Update later writes the measured speed.
                eventManager.FireEvent("Walking", Mathf.Abs(agent.speed));
            }
        }
        /// <summary>
        /// A zero payload means run released and returns the speed to walkSpeed; any other value
        /// selects runSpeed. Both values are read from the cached context at each event.
        /// </summary>
        void Run(CATEvent evt)
        {
            var input = (float)evt.data;
            stoppedMoving = false;

            if(input == 0)
            {
                currentSpeed = walkSpeed.GetValue(cachedContext);
            }
            else
            {
                currentSpeed = runSpeed.GetValue(cachedContext);
            }

            agent.speed = currentSpeed;
        }
        
        void Strafe(CATEvent evt)
        {
            var input = (float)evt.data;
            // Each event moves the agent once by input times speed along the player's right axis,
            // without scaling by frame time. For example, input 1 at speed 2 shifts it 2 units.
            agent.Move(playerObject.transform.right * input * currentSpeed);

            if(eventManager != null)
            {
                eventManager.FireEvent("Strafing", Mathf.Abs(agent.speed));
            }
        }
        /// <summary>
        /// Sets the flag so Update stops firing Stopped, then writes the event value, which Update
        /// sends as 0, into the walking parameter.
        /// </summary>
        void StoppedMoving(CATEvent evt)
        {
            stoppedMoving = true;
            var data = (float)evt.data;
            SetAnimationValue(walkingParameter, data);
        }
        void Turn(CATEvent evt)
        {
            var input = (float)evt.data;
            // Rotates by input degrees about the player's up axis, once per event.
            playerObject.transform.Rotate(playerObject.transform.up, input);
        }
        /// <summary>
        /// While the player is flagged as moving and a walking parameter exists, writes the agent's
        /// measured speed into that parameter each frame. An exactly zero speed fires Stopped
        /// instead, which ends these updates until the next Walk or Run.
        /// </summary>
        void Update()
        {
            if(!IsRunning) {return;};
            
            if(eventManager != null && walkingParameter != null && !stoppedMoving)
            {
                // Equals(0) compares exactly, so any tiny residual speed keeps sending values
                // rather than Stopped.
                if(agent.velocity.magnitude.Equals(0))
                {
                    eventManager.FireEvent("Stopped", Mathf.Abs(agent.velocity.magnitude));
                }
                else
                {
                    SetAnimationValue(walkingParameter, Mathf.Abs(agent.velocity.magnitude));
                }
            }
        }
    }
}
