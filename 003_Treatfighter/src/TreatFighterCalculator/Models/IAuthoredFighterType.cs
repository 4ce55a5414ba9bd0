/*
 * A read-only authored fighter type. It can be rolled by probability and holds a list of
 * per-MoveType probabilities, each of which can also be rolled.
 */
using System;
using System.Collections.Generic;
using ChimaeraPlatform.Models;

namespace TreatFighterCalculator.Models
{
    public interface IAuthoredFighterType : IProbabilityRollable
    {
        System.Guid AuthoredId { get; }
        string Name { get; }
        List<IAuthoredFighterTypeMoveProbability> MoveProbabilities { get; }
    }
}
