using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
	/// <summary>
	/// Action that enables or disables gravity on an object
	/// </summary>
	[CATegory("Action/Physics")]
	[CATDescription("Sets the gravity status of the target(s).",
		"target: The target(s) to change the gravity status of.",
		"useGravity: The gravity status to set.",
		"revertOnStop: Should the previous gravity status be reset when the Action stops?")]
	public class EnableGravityAction : CATAction
	{
		/// <summary>
		/// The object to enable gravity on.
		/// </summary>
		[Tooltip("Sets the gravity status of the target(s).")]
		public CATarget target;
		/// <summary>
		/// The new gravity value to use.
		/// </summary>
		[Tooltip("The gravity status to set.")]
		public BoolValue useGravity;
		/// <summary>
		/// Should we revert back to the previous values when we stop this action.
		/// </summary>
		[Tooltip("Should the previous gravity status be reset when the Action stops?")]
		public bool revertOnStop;

		/// <summary>
		/// Bool states for 3D bodies and gravity scales for 2D bodies go in separate lists, but
		/// both are read at the shared target index.
		/// </summary>
		List<bool> originalValues;
		List<float> originalValues2d;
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
		/// Changes the gravity status of the target.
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
			originalValues2d = new List<float>();
			originalTargets = new List<GameObject>();

			target.WithTargets( context, ( GameObject obj ) =>
				{
					Rigidbody body = obj.GetComponent<Rigidbody>();
					Rigidbody2D body2D = obj.GetComponent<Rigidbody2D>();

					if( body != null )
					{
						// The target and its old state are recorded before the change so Stop can
						// restore it.
						originalTargets.Add( obj );
						originalValues.Add( body.useGravity );
						originalValues2d.Add( 0f );

						body.useGravity = useGravity.GetValue( context );
						// A sleeping body would not react to the new gravity setting until
						// something else woke it.
						body.WakeUp();
					}
					else if( body2D != null )
					{
						originalTargets.Add( obj );
						originalValues.Add( false );
						originalValues2d.Add( body2D.gravityScale );

						// A 2D body has no gravity toggle, so true maps to a scale of 1 and false
						// to 0; the old scale, for example 2.5, is saved and put back on revert.
						body2D.gravityScale = useGravity.GetValue( context ) ? 1 : 0;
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
				// Restores in recording order; a component removed since Run is skipped.
				for( int i = 0; i < originalTargets.Count; i++ )
				{
					Rigidbody body = originalTargets[i].GetComponent<Rigidbody>();
					Rigidbody2D body2d = originalTargets[i].GetComponent<Rigidbody2D>();

					// Both value lists get an entry for every target, so their index matches
					// originalTargets.
					if( body != null )
					{ body.useGravity = originalValues[i]; }
					else if( body2d != null )
					{ body2d.gravityScale = originalValues2d[i]; }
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
			results.AddRange( ValidateField( "useGravity" ) );

			// Validate proper state.
			if( target.type == CATargetType.None )
			{ results.Add( ValidationResult.Warning( this, "target", "No target is specified, nothing will happen." ) ); }

			return results;
		}
	}
}
