/*
 * Specializes the generic list-removal action for AudioClip items and their wrappers.
 */
using UnityEngine;

using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
	public class RemoveFromAudioClipListAction : RemoveFromList<AudioClip, AudioClipValue, AudioClipListValue>
	{
	}
}
