/*
 * A serializable pair of a candy type Guid and an integer amount.
 */
using System;

namespace Treatfighter.Models
{
    [Serializable]
    public struct CandyAmount
    {
        public Guid candyType;
        public int amount;
    }
}
