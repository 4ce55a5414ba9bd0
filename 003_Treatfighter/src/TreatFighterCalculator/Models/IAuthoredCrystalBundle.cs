/*
 * A read-only authored crystal bundle with its Guid, an integer quantity and a decimal CHICost.
 */
using System;

namespace TreatFighterCalculator.Models
{
    public interface IAuthoredCrystalBundle
    {
        System.Guid AuthoredId { get; }
        int Quantity { get; }
        decimal CHICost { get; }
    }
}
