using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
	/// <summary>
	/// Action that allows you to save a the current variable to Player Prefs
	/// </summary>
	[CATegory("Action/Prefs")]
	[CATDescription("Save a specific value to Player Prefs.",
		"prefNamePrefix: The prefix of the value to save it under.",
		"prefNameBody: The body of the value to save it under.",
		"prefNamePostfix: The postfix of the value to save it under.",
		"value: The value to save.")]
	public class SetPrefAction : CATInstantAction
	{
		/// <summary>
		/// The preference name to set the value of.
		/// </summary>
		[Tooltip("The prefix of the value to save it under.")]
		public StringValue prefNamePrefix;

		/// <summary>
		/// The preference name to set the value of.
		/// </summary>
		[Tooltip("The body of the value to save it under.")]
		public StringValue prefNameBody;

		/// <summary>
		/// The preference name to set the value of.
		/// </summary>
		[Tooltip("The postfix of the value to save it under.")]
		public StringValue prefNamePostfix;

		/// <summary>
		/// The value to save.
		/// </summary>
		[Tooltip("The value to save.")]
		public ValueReference value;

		/// <summary>
		/// Sets the preference value.
		/// </summary>
		protected override void DoAction( CATContext context )
		{
			// Prefix, body and postfix are joined with no separator; for example "lvl", "3" and
			// "_score" give "lvl3_score".
			string prefName = prefNamePrefix.GetValue( context ) + prefNameBody.GetValue( context ) + prefNamePostfix.GetValue( context );
			ICATValue toSave = value.GetValue( context );

			// Value types other than float, int or string are never saved.
			if( toSave is ICATValue<float> )
			{ PlayerPrefs.SetFloat( prefName, (toSave as ICATValue<float>).GetValue( context ) ); }

			if( toSave is ICATValue<int> )
			{ PlayerPrefs.SetInt( prefName, (toSave as ICATValue<int>).GetValue( context ) ); }

			if( toSave is ICATValue<string> )
			{ PlayerPrefs.SetString( prefName, (toSave as ICATValue<string>).GetValue( context ) ); }
		}

		/// <summary>
		/// Validates this Action.
		/// </summary>
		public override List<ValidationResult> Validate()
		{
			// Cleanup.
			List<ValidationResult> results = base.Validate();

			// Validate nested structures.
			results.AddRange( ValidateField( "prefNamePrefix" ) );
			results.AddRange( ValidateField( "prefNameBody" ) );
			results.AddRange( ValidateField( "prefNamePostfix" ) );
			results.AddRange( ValidateField( "value" ) );

			// Validate proper state.
			if( prefNamePrefix.IsReference == false && prefNamePrefix.value == string.Empty
				&& prefNameBody.IsReference == false && prefNameBody.value == string.Empty
				&& prefNamePostfix.IsReference == false && prefNamePostfix.value == string.Empty )
			{ results.Add( ValidationResult.Error( this, "prefName", "No name is set, so this will not work." ) ); }

			if( value.target.type == CATargetType.None )
			{ results.Add( ValidationResult.Error( this, "value", "No value is set, so this will not work." ) ); }

			return results;
		}
	}
}
