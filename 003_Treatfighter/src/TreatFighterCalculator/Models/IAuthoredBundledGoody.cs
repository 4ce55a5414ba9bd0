/*
 * A read-only goody entry inside a bundle, giving the goody's Guid and how many are included.
 */
using System;

namespace TreatFighterCalculator.Models
{
    public interface IAuthoredBundledGoody
    {
        System.Guid GoodyId { get; }
        int Quantity { get; }
    }
}
