using System;
using UnityEngine;

namespace TreatFighter.Authoring
{
	/// <summary>
	/// A candy type as listed in the game service's inspector: matched to the game's candy by Name,
	/// with the icon shown for it.
	/// </summary>
	[Serializable]
	public class AuthoredCandyType
	{
		public string Name;
		public Sprite sprite;
	}

}
