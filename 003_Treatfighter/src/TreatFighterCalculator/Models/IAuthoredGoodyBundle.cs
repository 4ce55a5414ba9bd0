/*
 * A read-only authored bundle with a name, an integer price and the goodies it contains.
 */
using System.Collections.Generic;

namespace TreatFighterCalculator.Models
{
    public interface IAuthoredGoodyBundle
    {
        System.Guid AuthoredId { get; }
        string Name { get; }
        int Price { get; }
        List<IAuthoredBundledGoody> BundledGoodies { get; }
    }
}
