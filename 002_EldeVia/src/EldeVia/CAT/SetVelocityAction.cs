using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
	/// <summary>
	/// Action that sets a velocity on an object
	/// </summary>
	[CATegory("Action/Physics")]
	[CATDescription("Sets the velocity to a Rigidbody(2D) attached to the target(s).",
		"target: The object(s) to set the velocity of.",
		"newVelocity: The new velocity to set.",
		"revertOnStop: When this action stops, should the previous velocity be reset to the target(s)?")]
	public class SetVelocityAction : CATAction
	{
		/// <summary>
		/// The object to adjust velocity on.
		/// </summary>
		[Tooltip("The object(s) to set the velocity of.")]
		public CATarget target;
		/// <summary>
		/// The new velocity to set.
		/// </summary>
		[Tooltip("The new velocity to set.")]
		public Vector3Value newVelocity;
		/// <summary>
		/// Should we revert back to the previous velocity when we stop this action.
		/// </summary>
		[Tooltip("When this action stops, should the previous velocity be reset to the target(s)?")]
		public bool revertOnStop;
		/// <summary>
		/// Which axes should change?
		/// </summary>
		public BoolValue x = new BoolValue( true ), y = new BoolValue( true ), z = new BoolValue( true );

		List<Vector3> originalValues;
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
		/// Changes the velocity of the target(s).
		/// </summary>
		/// <param name="context">The context to run this Action given.</param>
		public override Deferred Run( CATContext context )
		{
			// If this Action is continuous, we run the parent function immediatly.
			if( IsRunning )
				return base.Run( context );
			// Otherwise, we run the parent function at the END of this function.
			Deferred d = base.Run( context );

			originalValues = new List<Vector3>();
			originalTargets = new List<GameObject>();

			target.WithTargets( context, ( GameObject obj ) =>
				{
					Rigidbody body = obj.GetComponent<Rigidbody>();
					Rigidbody2D body2D = obj.GetComponent<Rigidbody2D>();

					// The per-axis merge below keeps the current velocity on axes that are
					// disabled.
					Vector3 velocity = newVelocity.GetValue( context );
					if( body != null )
					{
						velocity = new Vector3(
							x.GetValue( context ) ? velocity.x : body.velocity.x,
							y.GetValue( context ) ? velocity.y : body.velocity.y,
							z.GetValue( context ) ? velocity.z : body.velocity.z );

						originalTargets.Add( obj );
						originalValues.Add( body.velocity );

						body.velocity = velocity;
						body.WakeUp();
					}
					else if( body2D != null )
					{
						// z is dropped, and the Vector2 is widened back to Vector3 with z set to
						// 0.
						velocity = new Vector2(
							x.GetValue( context ) ? velocity.x : body2D.velocity.x,
							y.GetValue( context ) ? velocity.y : body2D.velocity.y );

						originalTargets.Add( obj );
						// The 2D velocity is stored as a Vector3 with z at 0 and narrowed again on
						// restore.
						originalValues.Add( body2D.velocity );

						body2D.velocity = velocity;
						body2D.WakeUp();
					}
					else
					{
						Debug.LogWarning( obj.name + " does not contain a Rigidbody or Rigidbody2D component.", obj );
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
				for( int i = 0; i < originalTargets.Count; i++ )
				{
					Rigidbody body = originalTargets[i].GetComponent<Rigidbody>();
					Rigidbody2D body2d = originalTargets[i].GetComponent<Rigidbody2D>();

					// The full old velocity is restored on every axis, not just the ones that
					// changed.
					if( body != null )
					{ body.velocity = originalValues[i]; }
					else if( body2d != null )
					{ body2d.velocity = originalValues[i]; }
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
			results.AddRange( ValidateField( "newVelocity" ) );

			// Validate proper state.
			if( target.type == CATargetType.None )
			{ results.Add( ValidationResult.Warning( this, "target", "No target is specified, nothing will happen." ) ); }

			return results;
		}
	}
}
