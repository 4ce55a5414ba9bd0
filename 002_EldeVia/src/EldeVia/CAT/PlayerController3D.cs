using UnityEngine;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
	/// <summary>
	/// Action for performing various preset behaviours on an addressed GameObject.
	/// </summary>
	[CATegory("Action/Player")]
	[CATDescription("Adds 3D player controller behaviour.",
		"walkSpeed: Walking Speed multiplier for forces acting on the player while walking.",
		"runSpeed: Running Speed multiplier for forces acting on the player while running.",
		"turnSpeed: Turn speed multiplier.",
		"jumpControl: How much control will be retained while jumping.")]
	public class PlayerController3D : PlayerControllerBase
	{
		private CharacterController controller;
		private Vector3 moveVector;

		/// <summary>
		/// Default constructor.
		/// </summary>
		public PlayerController3D() {}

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

			// Base Run must come first: it finds playerObject, which the CharacterController
			// lookup below needs.
			Deferred r = base.Run(context);
			controller = playerObject.GetOrAddComponent<CharacterController>();
			return r;
		}

		///----------------------------------------------------------------------------------
		/// MONOBEHAVIOUR
		///----------------------------------------------------------------------------------

		void Update()
		{
			if (!IsRunning) return;

			// Starting from Vector3.down keeps a constant downward pull every frame, so the
			// controller stays pressed to the ground and reports ground hits.
			moveVector = Vector3.down;
			moveVector += playerObject.transform.forward * walkInput;
			moveVector += playerObject.transform.right * strafeInput;
			
			// The down component is scaled by currentSpeed too, so running pulls down twice as
			// hard with the default speeds.
			controller.Move(moveVector * currentSpeed * Time.deltaTime);

			// Stored so the base Walk and Strafe handlers can report speed to the animation
			// events.
			currentVelocity = controller.velocity;
		}
	}
}
