/*
 * A serializable pair of a candy type Guid and an ArmorType slot.
 */
using System;

namespace Treatfighter.Models
{
    [Serializable]
    public struct AuthoredArmor
    {
        public Guid candyType;
        public ArmorType armorType;

    }
}
