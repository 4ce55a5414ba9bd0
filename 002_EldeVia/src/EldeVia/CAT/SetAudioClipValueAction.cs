/*
 * Specializes the generic set-value action for AudioClip, wrapped as AudioClipValue.
 */
using UnityEngine;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
	[CATegory("Action/Values")]
	public class SetAudioClipValueAction : SetValueAction<AudioClipValue, AudioClip>
	{
	}
}
