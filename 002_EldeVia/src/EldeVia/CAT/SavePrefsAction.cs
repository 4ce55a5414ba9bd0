using UnityEngine;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
	/// <summary>
	/// Action that allows you to save all Player Prefs immediately
	/// </summary>
	[CATegory("Action/Prefs")]
	[CATDescription("Save all Player Prefs to disk immediately.")]
	public class SavePrefsAction : CATInstantAction
	{
		/// <summary>
		/// Saves any outstanding preferences for the game.
		/// </summary>
		protected override void DoAction( CATContext context )
		{
			PlayerPrefs.Save();
		}
	}
}
