/*
 * A concrete AudioClip list value; all behaviour comes from CATGenericListValueComponent.
 */
using UnityEngine;

namespace EldeVia.CAT.Values
{
	public class AudioClipListValueComponent : CATGenericListValueComponent<AudioClip>
	{
	}
}
