using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
	/// <summary>
	/// Action that applies a torque to an object. Useful for simulating spinning objects or wheels.
	/// </summary>
	[CATegory("Action/Physics")]
	[CATDescription("Applies an amount of torque to the target, potentially every fixed update.",
		"target: The object(s) to apply torque to.",
		"torqueAmount: The amount of torque to apply along each axis.",
		"forceMode: The force mode to use for 3d operations.",
		"forceMode2D: The force mode to use for 2d operations.",
		"continuous: If true, this will apply torque every fixed update until stopped.")]
	public class ApplyTorqueAction : CATAction
	{
		/// <summary>
		/// The object to apply torque to.
		/// </summary>
		[Tooltip("The object(s) to apply torque to.")]
		public CATarget target;
		/// <summary>
		/// The amount of torque to apply.
		/// </summary>
		[Tooltip("The ammount of torque to apply along each axis. For 2D only the X-Axis applies torque to the body.")]
		public Vector3Value torqueAmount;
		/// <summary>
		/// The mode of force to apply in 3D space.
		/// </summary>
		[Tooltip("The force mode to use for 3d operations.")]
		public ForceMode forceMode;
		/// <summary>
		/// The mode of force to apply in 2D space.
		/// </summary>
		[Tooltip("The force mode to use for 2d operations.")]
		public ForceMode2D forceMode2D;
		/// <summary>
		/// Should this action keep applying the torque every fixed update.
		/// </summary>
		[Tooltip("If true, this will apply torque every fixed update until stopped.")]
		public bool continuous;

		List<IEnumerator> appliedTorques;

		/// <summary>
		/// Returns true if this action is continuous.
		/// </summary>
		public override bool IsContinuous
		{
			get { return continuous; }
		}

		/// <summary>
		/// Returns true if this action is instant.
		/// </summary>
		public override bool IsInstant
		{
			get { return !continuous; }
		}

		/// <summary>
		/// Applies the torque.
		/// </summary>
		/// <param name="context">The context to run this Action given.</param>
		public override Deferred Run( CATContext context )
		{
			// If this Action is continuous, we run the parent function immediatly.
			if( IsRunning )
				return base.Run( context );
			// Otherwise, we run the parent function at the END of this function.
			Deferred d = base.Run( context );

			// Rebuilt on every fresh run, so Stop only touches coroutines from the latest run.
			appliedTorques = new List<IEnumerator>();

			// Each target is checked for a 3D body first; a target with both bodies gets only 3D
			// torque, and a target with neither is skipped silently.
			target.WithTargets( context, ( GameObject obj ) =>
				{
					Rigidbody body = obj.GetComponent<Rigidbody>();
					Rigidbody2D body2D = obj.GetComponent<Rigidbody2D>();
					IEnumerator cr = null;

					if( body != null )
					{ cr = ApplyTorque( body, torqueAmount.GetValue( context ) ); }
					else if( body2D != null )
					{ cr = ApplyTorque2D( body2D, torqueAmount.GetValue( context ) ); }

					if( cr != null )
					{
						// Stored before starting so Stop can find every coroutine this run began.
						appliedTorques.Add( cr );
						StartCoroutine( cr );
					}
				} );

			// For a one-shot run the first AddTorque has already happened inside StartCoroutine,
			// so stopping here still leaves one impulse applied.
			if( continuous == false )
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

			// The loop condition reads the live field, but stopping the coroutines here is what
			// ends a continuous run.
			for( int i = 0; i < appliedTorques.Count; i++ )
				StopCoroutine( appliedTorques[i] );

			return base.Stop();
		}

		/// <summary>
		/// Adds torque once per fixed step while continuous is true; with continuous false it
		/// applies exactly once.
		/// </summary>
		IEnumerator ApplyTorque( Rigidbody body, Vector3 torqueAmount )
		{
			do
			{
				body.AddTorque( torqueAmount, forceMode );
				yield return new WaitForFixedUpdate();
			}
			while( continuous == true );

			yield return null;
		}

		/// <summary>
		/// Rigidbody2D takes a scalar torque, so only the x component of the vector is used, as the
		/// tooltip says.
		/// </summary>
		IEnumerator ApplyTorque2D( Rigidbody2D body2D, Vector2 torqueAmount )
		{
			do
			{
				body2D.AddTorque( torqueAmount.x, forceMode2D );
				yield return new WaitForFixedUpdate();
			}
			while( continuous == true );

			yield return null;
		}

		/// <summary>
		/// Validates this Action.
		/// </summary>
		public override List<ValidationResult> Validate()
		{
			// Cleanup.
			List<ValidationResult> results = base.Validate();

			// Validate nested structures.
			results.AddRange( ValidateField( "target", target ) );
			results.AddRange( ValidateField( "torqueAmount", torqueAmount ) );

			// Validate proper state.
			if( target.type == CATargetType.None )
			{ results.Add( ValidationResult.Warning( this, "target", "No target is specified, so nothing will happen." ) ); }

			// A referenced value is only known at run time, so a zero check is only possible on a
			// literal.
			if( torqueAmount.IsReference == false && torqueAmount.value.magnitude == 0 )
			{ results.Add( ValidationResult.Warning( this, "torqueAmount", "No torque is specified, so nothing will happen." ) ); }

			return results;
		}
	}
}
