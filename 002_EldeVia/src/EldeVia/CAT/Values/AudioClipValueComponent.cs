/*
 * A concrete AudioClip value; all behaviour comes from CATGenericValueComponent.
 */
using UnityEngine;


namespace EldeVia.CAT.Values
{
	public class AudioClipValueComponent : CATGenericValueComponent<AudioClip>
	{
	}
}
