/*
 * A read-only candy amount whose lowercase member names match the fields of CandyAmount.
 */
using System;

namespace Treatfighter.Models
{
    public interface IAuthoredCandyAmount
    {
        Guid candyType { get; }
        int amount { get; }

    }
}
