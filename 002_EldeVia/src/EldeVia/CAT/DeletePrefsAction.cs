using UnityEngine;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
	/// <summary>
	/// Action that allows you to delete all values from Player Prefs
	/// </summary>
	[CATegory("Action/Prefs")]
	[CATDescription("Delete all values from Player Prefs.")]
	public class DeletePrefsAction : CATInstantAction
	{
		/// <summary>
		/// Deletes all values from Player Prefs.
		/// </summary>
		protected override void DoAction( CATContext context )
		{
			// Removes every key, including ones written by other systems in the game.
			PlayerPrefs.DeleteAll();
		}
	}
}
