using System;

namespace TreatFighter.Authoring
{
	/// <summary>
	/// A fighter type as listed in the game service's inspector, matched to the game's fighter type
	/// by Name.
	/// </summary>
	[Serializable]
	public class AuthoredFighterType
	{
		public string Name;
	}

}
