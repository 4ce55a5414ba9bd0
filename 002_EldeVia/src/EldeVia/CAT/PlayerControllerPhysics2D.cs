using UnityEngine;
using UnityEngine.Serialization;
using System.Collections.Generic;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
	/// <summary>
	/// Action for performing various preset behaviours on an addressed GameObject.
	/// </summary>
	[CATegory("Action/Player")]
	[CATDescription("Adds physics-based 2D player controller behaviour.",
		"walkSpeed: Walking Speed multiplier for forces acting on the player while walking.",
		"runSpeed: Running Speed multiplier for forces acting on the player while running.",
		"turnSpeed: Turn speed while in Top Down mode.",
		"controlMode: Should the controller use Top Down or Side Scroll mode?",
		"stopDistance: How far the player will travel after stopping (0-1. 0 stops on a dime, 1 lets physics stop the player.)",
		"jumpControl: How much control will be retained while jumping.")]
	public class PlayerControllerPhysics2D : PlayerControllerBase
	{
		/// <summary>
		/// Amount of acceleration force on the Player.
		/// </summary>
		[Tooltip("Amount of acceleration force on the Player."), FormerlySerializedAs("accelleration")]
		public FloatValue acceleration = new FloatValue(1f);

		/// <summary>
		/// Should the controller use Top Down or Side Scroll mode?
		/// </summary>
		[Tooltip("Should the controller use Top Down or Side Scroll mode?")]
		public ControllerMode2D controlMode;

		/// <summary>
		/// How far the player will travel after stopping (0-1. 0 stops on a dime, 1 lets physics stop the player.)
		/// </summary>
		[Tooltip("How far the player will travel after stopping (0-1. 0 stops on a dime, 1 lets physics stop the player.)")]
		[Range(0f,1f)]
		public float stopDistance;

		/// <summary>
		/// All component references are looked up once in Run; components added later are not seen.
		/// </summary>
		private PlayerGrounded grounded;
		private Rigidbody rb;
		private Rigidbody2D rb2d;
		private float walkForceAmount;
		private float strafeForceAmount;
		private float stopAmount;
		private float lastTurnInput;

		/// <summary>
		/// Default constructor.
		/// </summary>
		public PlayerControllerPhysics2D() {}

		///----------------------------------------------------------------------------------
		/// PROPERTIES
		///----------------------------------------------------------------------------------

		/// <summary>
		/// Action is continuous, meaning it runs repeatedly until manually stopped.
		/// </summary>
		public override bool IsContinuous { get { return true; } }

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

			results.AddRange(ValidateField("acceleration"));

			if (!acceleration.IsReference && acceleration.value == 0)
			{
				results.Add(ValidationResult.Warning(this, "acceleration", "acceleration is set to zero, player will not be able to move."));
			}

			return results;
		}

		/// <summary>
		/// Runs the action.
		/// </summary>
		/// <param name="context">CATContext in which the action is running.</param>
		public override Deferred Run(CATContext context)
		{
			// We're already running, just return
			if (IsRunning) return base.Run(context);

			Deferred r = base.Run(context);

			// Either body may be missing. FixedUpdate prefers the 3D Rigidbody and falls back to
			// Rigidbody2D.
			rb = playerObject.GetComponent<Rigidbody>();
			rb2d = playerObject.GetComponent<Rigidbody2D>();
			grounded = playerObject.GetComponent<PlayerGrounded>();

			return r;
		}

		///----------------------------------------------------------------------------------
		/// MONOBEHAVIOUR
		///----------------------------------------------------------------------------------

		protected void FixedUpdate()
		{
			if (!IsRunning) return;

			// Acceleration is scaled by raw input, so an input of -1 pushes backward at full
			// force.
			walkForceAmount = walkInput * acceleration.GetValue(cachedContext);
			strafeForceAmount = strafeInput * acceleration.GetValue(cachedContext);
			stopAmount = stopDistance;

			// Without a PlayerGrounded component the player always counts as grounded.
			if (grounded != null && !grounded.Grounded)
			{
				// In the air, force is scaled by jumpControl; for example 0.5 halves it.
				walkForceAmount = walkInput * jumpControl * acceleration.GetValue(cachedContext);
				strafeForceAmount = strafeInput * jumpControl * acceleration.GetValue(cachedContext);
				// Airborne damping comes from jumpControl instead of stopDistance: jumpControl 1
				// gives stopAmount 0 and halts horizontal motion when input is released, while 0
				// keeps full momentum.
				stopAmount = 1f - jumpControl;
			}			

			if (controlMode == ControllerMode2D.SideScrollMode)
			{
				if (rb != null)
				{
					ApplySideScrollForces(rb, walkForceAmount);
					currentVelocity = rb.velocity;
				}
				else if (rb2d != null)
				{
					ApplySideScrollForces2D(rb2d, walkForceAmount);
					currentVelocity = rb2d.velocity;
				}
			}
			else
			{
				// Top down mode rotates only when turn input changes to a new nonzero value, so
				// holding a steady input turns once.
				if (turnInput != 0 && turnInput != lastTurnInput)
				{
					playerObject.transform.Rotate(playerObject.transform.up, turnInput * turnSpeed.GetValue(cachedContext));
				}

				lastTurnInput = turnInput;

				if (rb != null)
				{
					ApplyTopDownForces(rb, walkForceAmount, strafeForceAmount);
					currentVelocity = rb.velocity;
				}
				else if (rb2d != null)
				{
					ApplyTopDownForces2D(rb2d, walkForceAmount, strafeForceAmount);
					currentVelocity = rb2d.velocity;
				}
			}
		}

		/// <summary>
		/// Applies side scroll forces on 3D physics object based on forces calculated in FixedUpdate.
		/// </summary>
		/// <param name="rb">3D Rigidbody component of Player to apply forces on.</param>
		/// <param name="walkForceAmount">Amount of force to apply while walking.</param>
		private void ApplySideScrollForces(Rigidbody rb, float walkForceAmount)
		{
			// The speed cap limits only when force is added; other forces can still push velocity
			// past currentSpeed.
			if (rb.velocity.magnitude < currentSpeed)
			{
				rb.AddForce(Vector3.right * walkForceAmount, ForceMode.Acceleration);
			}

			// Damping applies whenever input is not exactly full, so partial input like 0.5 is
			// also damped every step.
			if (Mathf.Abs(walkInput) != 1f)
			{
				// stopAmount scales x each physics step; with 0.5 a speed of 4 drops to 2, then 1.
				rb.velocity = new Vector3(rb.velocity.x * (stopAmount), rb.velocity.y, rb.velocity.z);
			}
		}

		/// <summary>
		/// Applies side scroll forces on 2D physics object based on forces calculated in FixedUpdate.
		/// </summary>
		/// <param name="rb2d">2D Rigidbody component of Player to apply forces on.</param>
		/// <param name="walkForceAmount">Amount of force to apply while walking.</param>
		private void ApplySideScrollForces2D(Rigidbody2D rb2d, float walkForceAmount)
		{
			if (rb2d.velocity.magnitude < currentSpeed)
			{
				rb2d.AddForce(Vector2.right * walkForceAmount, ForceMode2D.Force);
			}

			if (Mathf.Abs(walkInput) != 1f)
			{
				rb2d.velocity = new Vector2(rb2d.velocity.x * (stopAmount), rb2d.velocity.y);
			}
		}

		/// <summary>
		/// Applies top down perspective forces on 3D physics object based on forces calculated in FixedUpdate.
		/// </summary>
		/// <param name="rb">3D Rigidbody component of Player to apply forces on.</param>
		/// <param name="walkForceAmount">Amount of force to apply while walking.</param>
		/// <param name="strafeForceAmount">Amount of force to apply while strafing.</param>
		private void ApplyTopDownForces(Rigidbody rb, float walkForceAmount, float strafeForceAmount)
		{
			if (rb.velocity.magnitude < currentSpeed)
			{
				rb.AddForce(rb.transform.forward * walkForceAmount, ForceMode.Acceleration);
				rb.AddForce(rb.transform.right * strafeForceAmount, ForceMode.Acceleration);
			}

			// Damping is skipped while either axis has full input, so strafing at full keeps
			// forward motion undamped too.
			if (Mathf.Abs(walkInput) != 1f && Mathf.Abs(strafeInput) != 1f)
			{
				rb.velocity = new Vector3(rb.velocity.x * (stopAmount), rb.velocity.y, rb.velocity.z * (stopAmount));
			}
		}

		/// <summary>
		/// Applies top down perspective forces on 2D physics object based on forces calculated in FixedUpdate.
		/// </summary>
		/// <param name="rb2d">2D Rigidbody component of Player to apply forces on.</param>
		/// <param name="walkForceAmount">Amount of force to apply while walking.</param>
		/// <param name="strafeForceAmount">Amount of force to apply while strafing.</param>
		private void ApplyTopDownForces2D(Rigidbody2D rb2d, float walkForceAmount, float strafeForceAmount)
		{
			if (rb2d.velocity.magnitude < currentSpeed)
			{
				// transform.forward is a 3D vector; this 2D AddForce keeps only its x and y
				// components.
				rb2d.AddForce(rb2d.transform.forward * walkForceAmount, ForceMode2D.Force);
				rb2d.AddForce(rb2d.transform.right * strafeForceAmount, ForceMode2D.Force);
			}

			if (Mathf.Abs(walkInput) != 1f && Mathf.Abs(strafeInput) != 1f)
			{
				// Top down 2D damps both x and y, since y is a ground direction here and not
				// gravity.
				rb2d.velocity = new Vector2(rb2d.velocity.x * (stopAmount), rb2d.velocity.y * (stopAmount));
			}
		}
	}
}
