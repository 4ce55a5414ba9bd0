/*
 * Moves the player's Rigidbody with acceleration forces on each physics step, using the walk and
 * strafe input that the base class stores from state machine events. FixedUpdate scales that input
 * by acceleration, adds force only while the speed is below the walk or run speed, and damps
 * horizontal velocity when neither input is at full magnitude. The velocity it writes back feeds
 * the base class's animation events.
 */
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
	[CATDescription("Adds physics-based 3D player controller behaviour.", 
		"walkSpeed: Walking Speed multiplier for forces acting on the player while walking.",
		"runSpeed: Running Speed multiplier for forces acting on the player while running.",
		"stopDistance: How far the player will travel after stopping (0-1. 0 stops on a dime, 1 lets physics stop the player.)",
		"jumpControl: How much control will be retained while jumping.")]
	public class PlayerControllerPhysics3D : PlayerControllerBase
	{
		/// <summary>
		/// Amount of acceleration force on the Player.
		/// </summary>
		[Tooltip("Amount of acceleration force on the Player."), FormerlySerializedAs("accelleration")]
		public FloatValue acceleration = new FloatValue(1f);

		/// <summary>
		/// How far the player will travel after stopping (0-1. 0 stops on a dime, 1 lets physics stop the player.)
		/// </summary>
		[Tooltip("How far the player will travel after stopping (0-1. 0 stops on a dime, 1 lets physics stop the player.)")]
		[Range(0f,1f)]
		public float stopDistance;

		private PlayerGrounded grounded;
		private Rigidbody rb;
		private float walkForceAmount;
		private float strafeForceAmount;
		private float stopAmount;

		/// <summary>
		/// Default constructor.
		/// </summary>
		public PlayerControllerPhysics3D() {}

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
			
			// Only a literal zero warns, since a referenced value is only resolved at run time.
			if (!acceleration.IsReference && acceleration.value == 0)
			{
				results.Add(ValidationResult.Warning(this, "acceleration", "acceleration is set to zero, player will not be able to move."));
			}
			
			return results;
		}

		///----------------------------------------------------------------------------------
		/// MONOBEHAVIOUR
		///----------------------------------------------------------------------------------

		protected void FixedUpdate()
		{
			// IsRunning is set by the base Run, which also finds playerObject and caches the
			// context.
			if (!IsRunning) return;

			rb = playerObject.GetComponent<Rigidbody>();
			grounded = playerObject.GetComponent<PlayerGrounded>();

			walkForceAmount = walkInput * acceleration.GetValue(cachedContext);
			strafeForceAmount = strafeInput * acceleration.GetValue(cachedContext);
			stopAmount = stopDistance;

			// With a PlayerGrounded reporting airborne, force scales by jumpControl and damping
			// uses 1 - jumpControl. For example, jumpControl 0.25 gives a quarter of the force and
			// keeps 75% of the horizontal velocity each step. With no PlayerGrounded, the player
			// counts as grounded.
			if (grounded != null && !grounded.Grounded)
			{
				walkForceAmount = walkInput * jumpControl * acceleration.GetValue(cachedContext);
				strafeForceAmount = strafeInput * jumpControl * acceleration.GetValue(cachedContext);
				stopAmount = 1f - jumpControl;
			}

			// currentSpeed is runSpeed while running and walkSpeed otherwise, so force stops once
			// speed reaches it, though one step's force can overshoot.
			if (rb.velocity.magnitude < currentSpeed)
			{
				rb.AddForce(playerObject.transform.forward * walkForceAmount, ForceMode.Acceleration);
				rb.AddForce(playerObject.transform.right * strafeForceAmount, ForceMode.Acceleration);
			}

			// For example, walkInput 0.5 with stopDistance 0.2 keeps 20% of the x and z velocity
			// each step. Y is left alone so gravity and jumps carry on.
			if (Mathf.Abs(walkInput) != 1f && Mathf.Abs(strafeInput) != 1f)
			{
				rb.velocity = new Vector3(rb.velocity.x * (stopAmount), rb.velocity.y, rb.velocity.z * (stopAmount));
			}

			// The base Walk and Strafe handlers report the absolute x and z of this value in their
			// Walking and Strafing events.
			currentVelocity = rb.velocity;
		}
	}
}
