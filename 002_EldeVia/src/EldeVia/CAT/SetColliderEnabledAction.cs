using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
	/// <summary>
	/// Action that enables or disables the collider(s) of an object
	/// </summary>
	[CATegory("Action/Physics")]
	[CATDescription("Sets the enabled status of the targeted Collider(s).",
		"target: The object(s) to set the new enabled status to.",
		"isEnabled: The new enabled status.",
		"revertOnStop: When this Action stops, should the previous enabled status be reset to the target(s)?")]
	public class SetColliderEnabledAction : CATAction
	{
		/// <summary>
		/// The object whose collider is changed.
		/// </summary>
		[Tooltip("The object(s) to set the new enabled status to.")]
		public CATarget target;
		/// <summary>
		/// The new enabled value to use.
		/// </summary>
		[Tooltip("The new enabled status.")]
		public BoolValue isEnabled;
		/// <summary>
		/// Should we revert back to the previous values when we stop this action.
		/// </summary>
		[Tooltip("When this Action stops, should the previous enabled status be reset to the target(s)?")]
		public bool revertOnStop;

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
		/// Changes the enabled state of the target's collider.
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
					Collider collider = obj.GetComponent<Collider>();
					Collider2D collider2d = obj.GetComponent<Collider2D>();

					// Objects without any collider are left out, keeping both lists the same
					// length.
					if( collider == null && collider2d == null ) return;

					originalTargets.Add( obj );

					// When both 3D and 2D colliders exist, only the 3D one is changed and
					// restored.
					if( collider != null )
					{
						originalValues.Add( collider.enabled );
						// GetComponent returns only the first collider, so any further colliders
						// on the object keep their state.
						collider.enabled = isEnabled.GetValue( context );
					}
					else if( collider2d != null )
					{
						originalValues.Add( collider2d.enabled );
						collider2d.enabled = isEnabled.GetValue( context );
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
					Collider collider = originalTargets[i].GetComponent<Collider>();
					Collider2D collider2d = originalTargets[i].GetComponent<Collider2D>();

					// The stored value is used for whichever collider type the object has now.
					if( collider != null )
					{ collider.enabled = originalValues[i]; }
					else if( collider2d != null )
					{ collider2d.enabled = originalValues[i]; }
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
			results.AddRange( ValidateField( "isEnabled" ) );

			// Validate proper state.
			if( target.type == CATargetType.None )
			{ results.Add( ValidationResult.Warning( this, "target", "No target is specified, nothing will happen." ) ); }

			return results;
		}
	}
}
