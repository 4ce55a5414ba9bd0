/*
 * A read-only authored candy type, identified by a Guid and carrying a display name.
 */
namespace TreatFighterCalculator.Models
{
    public interface IAuthoredCandyType
    {
        System.Guid AuthoredId { get; }
        string Name { get; }
    }
}
