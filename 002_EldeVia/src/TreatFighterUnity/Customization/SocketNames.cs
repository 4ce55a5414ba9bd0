/*
 * Body socket slots for character customization; members keep implicit values, so Head is zero and
 * the default.
 */
using UnityEngine;

namespace TreatFighterUnity.Customization {
	public enum SocketNames {
		Head,
		Helmet,
		RightShoulder,
		LeftShoulder,
		UpperLeftArm,
		UpperRightArm,
		LowerLeftArm,
		LowerRightArm,
		RightHand,
		LeftHand,
		Torso,
		Waist,
		UpperRightLeg,
		UpperLeftLeg,
		LowerRightLef,
		LowerLeftLeg,
		RightFoot,
		LeftFoot,
		Skin
	}
}
