/*
 * A read-only armor definition: a candy type Guid and its ArmorType slot.
 */
using System;

namespace Treatfighter.Models
{
    public interface IAuthoredArmor
    {
        Guid CandyType { get; }
        ArmorType ArmorType { get; }
    }
}
