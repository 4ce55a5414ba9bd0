using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
	/// <summary>
	/// Action that sets the gravity to the entire game
	/// </summary>
	[CATegory("Action/Physics")]
	[CATDescription("Sets the gravity for the entire game.",
		"newGravity: The new gravity to set. Default gravity is -9.81.",
		"revertOnStop: Should the previous gravity be reset when this Action stops?")]
	public class SetGameGravityAction : CATAction
	{
		/// <summary>
		/// The new gravtiy value to use.
		/// </summary>
		[Tooltip("The new gravity to set. Default gravity is -9.81.")]
		public Vector3Value newGravity;
		/// <summary>
		/// Should we revert back to the previous values when we stop this action.
		/// </summary>
		[Tooltip("Should the previous gravity be reset when this Action stops?")]
		public bool revertOnStop;

		/// <summary>
		/// One value is kept because there is a single global gravity; a second run before Stop
		/// overwrites it.
		/// </summary>
		Vector3 originalGravity;

		/// <summary>
		/// Returns true if this action is continuous.
		/// </summary>
		public override bool IsContinuous
		{
			get { return revertOnStop; }
		}

		/// <summary>
		/// Returns true if this action is instant.
		/// </summary>
		public override bool IsInstant
		{
			get { return !revertOnStop; }
		}

		/// <summary>
		/// Changes the gravity of the entire game.
		/// </summary>
		/// <param name="context">The context to run this Action given.</param>
		public override Deferred Run( CATContext context )
		{
			// If this Action is continuous, we run the parent function immediatly.
			if( IsRunning )
				return base.Run( context );
			// Otherwise, we run the parent function at the END of this function.
			Deferred d = base.Run( context );

			// Only 3D physics gravity is changed; 2D physics gravity is a separate setting.
			originalGravity = Physics.gravity;
			Physics.gravity = newGravity.GetValue( context );

			// If we're told to revert back immediately, let's do that.
			if( revertOnStop == false )
			{ Stop(); }

			return d;
		}

		/// <summary>
		/// Stops this Action.
		/// </summary>
		public override bool Stop()
		{
			if( IsRunning == false )
				return false;

			// If we were honoring the revertOnStop value, let's do that.
			if( revertOnStop == true )
				Physics.gravity = originalGravity;

			return base.Stop();
		}

		/// <summary>
		/// Validates this Action.
		/// </summary>
		public override List<ValidationResult> Validate()
		{
			// Cleanup.
			List<ValidationResult> results = base.Validate();

			// Validate nested structures.
			results.AddRange( ValidateField( "newGravity" ) );

			return results;
		}
	}
}
