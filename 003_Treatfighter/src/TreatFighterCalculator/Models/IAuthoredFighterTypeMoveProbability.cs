/*
 * One rollable entry in a fighter type's move list, naming the MoveType it stands for.
 */
using System;
using ChimaeraPlatform.Models;
using Treatfighter.Models;

namespace TreatFighterCalculator.Models
{
    public interface IAuthoredFighterTypeMoveProbability : IProbabilityRollable
    {
        System.Guid AuthoredId { get; }
        MoveType MoveType { get; }
    }
}
