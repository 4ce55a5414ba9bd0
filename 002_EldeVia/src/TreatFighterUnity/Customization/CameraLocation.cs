/*
 * Serializable pairing of a camera position name with a Transform.
 */
using UnityEngine;

namespace TreatFighterUnity.Customization
{
	[System.Serializable]
	public struct CameraLocation
	{
		public CameraPositionNames positionName;
		public Transform transform;
	}
}
