/*
 * An item with an int Id that can be resolved into, or reversed out of, a TreatfighterGameState.
 * Each direction has its own readiness flag.
 */
using ChimaeraPlatform;
using Treatfighter.Models;

namespace Treatfighter.Interfaces
{
    public interface IResolvable
    {
        int Id { get; }
        bool IsReadyToResolve { get; }
        bool IsReadyToReverse { get; }
        void Resolve(TreatfighterGameState state);
        void Reverse(TreatfighterGameState state);
    }
}
