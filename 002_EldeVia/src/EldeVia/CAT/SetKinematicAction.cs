using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
	/// <summary>
	/// Action that enables or disables the kinematic status of an object
	/// </summary>
	[CATegory("Action/Physics")]
	[CATDescription("Sets the kinematic status of the target(s).",
		"target: The target(s) to change the kinematic status of.",
		"isKinematic: The kinematic status to set.",
		"revertOnStop: Should the previous kinematic status be reset when the Action stops?")]
	public class SetKinematicAction : CATAction
	{
		/// <summary>
		/// The object to enable kinematic on.
		/// </summary>
		[Tooltip("Sets the kinematic state of the target(s).")]
		public CATarget target;
		/// <summary>
		/// The new kinematic value to use.
		/// </summary>
		[Tooltip("The kinematic state to set.")]
		public BoolValue isKinematic;
		/// <summary>
		/// Should we revert back to the previous values when we stop this action.
		/// </summary>
		[Tooltip("Should the previous kinematic state be reset when the Action stops?")]
		public bool revertOnStop;

		/// <summary>
		/// One bool list serves both body types, since either kind of kinematic flag is a bool.
		/// </summary>
		List<bool> originalValues;
		List<GameObject> originalTargets;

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
		/// Changes the kinematic state of the current object.
		/// </summary>
		/// <param name="context">The context to run this Action given.</param>
		public override Deferred Run( CATContext context )
		{
			// If this Action is continuous, we run the parent function immediatly.
			if( IsRunning )
				return base.Run( context );
			// Otherwise, we run the parent function at the END of this function.
			Deferred d = base.Run( context );

			originalValues = new List<bool>();
			originalTargets = new List<GameObject>();

			target.WithTargets( context, ( GameObject obj ) =>
				{
					Rigidbody body = obj.GetComponent<Rigidbody>();
					Rigidbody2D body2D = obj.GetComponent<Rigidbody2D>();

					if( body != null )
					{
						originalTargets.Add( obj );
						originalValues.Add( body.isKinematic );

						body.isKinematic = isKinematic.GetValue( context );
						// Wakes the body so the new state applies right away.
						body.WakeUp();
					}
					else if( body2D != null )
					{
						originalTargets.Add( obj );
						originalValues.Add( body2D.isKinematic );

						body2D.isKinematic = isKinematic.GetValue( context );
						body2D.WakeUp();
					}
				} );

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
			{
				// Restores by index; the order of originalTargets and originalValues must stay
				// matched.
				for( int i = 0; i < originalTargets.Count; i++ )
				{
					Rigidbody body = originalTargets[i].GetComponent<Rigidbody>();
					Rigidbody2D body2d = originalTargets[i].GetComponent<Rigidbody2D>();

					if( body != null )
					{ body.isKinematic = originalValues[i]; }
					else if( body2d != null )
					{ body2d.isKinematic = originalValues[i]; }
				}
			}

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
			results.AddRange( ValidateField( "target" ) );
			results.AddRange( ValidateField( "isKinematic" ) );

			// Validate proper state.
			if( target.type == CATargetType.None )
			{ results.Add( ValidationResult.Warning( this, "target", "No target is specified, nothing will happen." ) ); }

			return results;
		}
	}
}
