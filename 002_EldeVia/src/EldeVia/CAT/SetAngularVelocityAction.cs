using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
	/// <summary>
	/// Action that sets the angular velocity on an object
	/// </summary>
	[CATegory("Action/Physics")]
	[CATDescription("Sets the angular velocity to a Rigidbody(2D) attached to the target(s).",
		"target: The object(s) to set the angular velocity of.",
		"newVelocity: The new angular velocity to set.",
		"revertOnStop: When this action stops, should the previous angular velocity be reset to the target(s)?")]
	public class SetAngularVelocityAction : CATAction
	{
		/// <summary>
		/// The object to adjust angular velocity on.
		/// </summary>
		[Tooltip("The object(s) to set the velocity of.")]
		public CATarget target;
		/// <summary>
		/// The new angular velocity to set.
		/// </summary>
		[Tooltip("The new angular velocity to set.")]
		public Vector3Value newVelocity;
		/// <summary>
		/// Should we revert back to the previous velocity when we stop this action.
		/// </summary>
		[Tooltip("When this action stops, should the previous angular velocity be reset to the target(s)?")]
		public bool revertOnStop;
		/// <summary>
		/// Which axes should change?
		/// </summary>
		public BoolValue x = new BoolValue( true ), y = new BoolValue( true ), z = new BoolValue( true );

		List<Vector3> originalValues;
		List<float> original2DValues;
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
		/// Changes the angular velocity of the target(s).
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
			original2DValues = new List<float>();
			originalTargets = new List<GameObject>();

			target.WithTargets( context, ( GameObject obj ) =>
				{
					Rigidbody body = obj.GetComponent<Rigidbody>();
					Rigidbody2D body2D = obj.GetComponent<Rigidbody2D>();

					// Read once per target, so a referenced value may differ between targets.
					Vector3 velocity = newVelocity.GetValue( context );
					if( body != null )
					{
						// Axes whose flag is false keep the body's current spin; with only y
						// enabled, (5,6,7) on a body spinning at (1,2,3) gives (1,6,3).
						velocity = new Vector3(
							x.GetValue( context ) ? velocity.x : body.angularVelocity.x,
							y.GetValue( context ) ? velocity.y : body.angularVelocity.y,
							z.GetValue( context ) ? velocity.z : body.angularVelocity.z );

						originalTargets.Add( obj );
						// The full old vector is stored, so revert also restores axes that were
						// left unchanged.
						originalValues.Add( body.angularVelocity );

						body.angularVelocity = velocity;
						body.WakeUp();
					}
					else if( body2D != null )
					{
						originalTargets.Add( obj );
						original2DValues.Add( body2D.angularVelocity );

						// A 2D body spins only about z, so the z component is used and the axis
						// flags are ignored.
						body2D.angularVelocity = newVelocity.GetValue( context ).z;
						body2D.WakeUp();
					}
					else
					{
						// The warning names the object and passes it as context so it can be
						// selected from the console.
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
				// The 3D and 2D lists each keep their own position, in the order targets were recorded.
				int index3D = 0, index2D = 0;
				for( int i = 0; i < originalTargets.Count; i++ )
				{
					Rigidbody body = originalTargets[i].GetComponent<Rigidbody>();
					Rigidbody2D body2d = originalTargets[i].GetComponent<Rigidbody2D>();

					if( body != null )
					{ body.angularVelocity = originalValues[index3D++]; }
					else if( body2d != null )
					{ body2d.angularVelocity = original2DValues[index2D++]; }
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
			if( target != null && target.type == CATargetType.None )
			{ results.Add( ValidationResult.Warning( this, "target", "No target is specified, nothing will happen." ) ); }

			return results;
		}
	}
}
