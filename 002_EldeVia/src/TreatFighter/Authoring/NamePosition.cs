/*
 * Two-value enum marking a name position as First or Last.
 */
using UnityEngine;

namespace TreatFighter.Authoring
{
	public enum NamePosition
	{
		First,
		Last
	};

}
