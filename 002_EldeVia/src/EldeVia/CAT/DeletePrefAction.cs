using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
	/// <summary>
	/// Action that allows you to delete a specific variable from Player Prefs
	/// </summary>
	[CATegory("Action/Prefs")]
	[CATDescription("Delete a specific value from Player Prefs.",
		"prefName: The value to delete.")]
	public class DeletePrefAction : CATInstantAction
	{
		/// <summary>
		/// The preference name to delete.
		/// </summary>
		[Tooltip("The value to delete.")]
		public StringValue prefName;

		/// <summary>
		/// Deletes the specified value from Player Prefs.
		/// </summary>
		protected override void DoAction( CATContext context )
		{
			// Deleting a key that is missing does nothing.
			PlayerPrefs.DeleteKey( prefName.GetValue( context ) );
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

			// Validate proper state.
			if( prefName.IsReference == false && prefName.value == string.Empty )
			{ results.Add( ValidationResult.Error( this, "prefName", "No name is set, so this will not work." ) ); }

			return results;
		}
	}
}
