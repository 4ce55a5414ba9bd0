/*
 * Named camera positions for customization: full body or face closeup.
 */
using UnityEngine;


namespace TreatFighterUnity.Customization {
	public enum CameraPositionNames {
		FullBody,
		FaceCloseup
	}
}
