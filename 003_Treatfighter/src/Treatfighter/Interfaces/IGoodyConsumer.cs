/*
 * Something a goody can be applied to. The applied goody's id can only be set, and the OwnedGoody
 * can be read, along with the GoodyType it accepts and its EffectiveDuration.
 */
using Treatfighter.Models;
using TreatFighterCalculator.Models;

namespace Treatfighter.Interfaces
{
    public interface IGoodyConsumer
    {
        int AppliedGoodyId { set; }
        OwnedGoody AppliedGoody { get; }
        GoodyType ApplicableGoody { get; }
        int EffectiveDuration { get; }
    }
}
