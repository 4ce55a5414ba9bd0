/*
 * Body slots an armor piece can fill, with None first as the zero default.
 */
namespace Treatfighter.Models
{
    public enum ArmorType
    {
        None,
        Head,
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
        LowerRightLeg,
        LowerLeftLeg,
        RightFoot,
        LeftFoot,
        Back,
    }
}
