/*
 * A read-only goody definition with a name, description, integer price, GoodyType, a count of uses
 * and a float ReductionPercent.
 */
using Treatfighter.Models;

namespace TreatFighterCalculator.Models
{
    public interface IGoody
    {
        System.Guid AuthoredId { get; }
        string Name { get; }
        string Description { get; }
        int Price { get; }
        GoodyType GoodyType { get; }
        int Uses { get; }
        float ReductionPercent { get; }
    }
}
