using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
	/// <summary>
	/// Action that allows you to read a value from Player Prefs
	/// </summary>
	[CATegory("Action/Prefs")]
	[CATDescription("Retrieve a value from Player Prefs and save it to Store In.",
		"prefName: The value to retrieve.",
		"storeIn: The value to save it in.")]
	public class GetPrefAction : CATInstantAction
	{
		/// <summary>
		/// The preference name to retrieve the value of.
		/// </summary>
		[Tooltip("The value to retrieve.")]
		public StringValue prefName;

		/// <summary>
		/// The value to save the result in.
		/// </summary>
		[Tooltip("The value to save it in.")]
		public ValueReference storeIn;

		/// <summary>
		/// Gets the preference value and stores it in the Store In value.
		/// </summary>
		protected override void DoAction( CATContext context )
		{
			// Get the location to store this stuffs.
			ICATValue destination = storeIn.GetValue( context );

			// The type checks do not use else, so a destination that matches more than one type is
			// written more than once, and the last match wins.
			if( destination is ICATValue<float> )
			{ destination.SetGenericValue( context, PlayerPrefs.GetFloat( prefName.GetValue( context ) ) ); }

			if( destination is ICATValue<int> )
			{ destination.SetGenericValue( context, PlayerPrefs.GetInt( prefName.GetValue( context ) ) ); }

			if( destination is ICATValue<string> )
			{ destination.SetGenericValue( context, PlayerPrefs.GetString( prefName.GetValue( context ) ) ); }
		}

		/// <summary>
		/// Validates this Action.
		/// </summary>
		public override List<ValidationResult> Validate()
		{
			// Cleanup.
			List<ValidationResult> results = base.Validate();

			// Validate nested structures.
			results.AddRange( ValidateField( "prefName" ) );
			results.AddRange( ValidateField( "storeIn" ) );

			// Validate proper state.
			if( prefName.IsReference == false && prefName.value == string.Empty )
			{ results.Add( ValidationResult.Error( this, "prefName", "No name is set, so this will not work." ) ); }

			// A storeIn with no target cannot supply a destination for the value.
			if( storeIn.target.type == CATargetType.None )
			{ results.Add( ValidationResult.Error( this, "storeIn", "No store in value set, so this will not work." ) ); }

			return results;
		}
	}
}
