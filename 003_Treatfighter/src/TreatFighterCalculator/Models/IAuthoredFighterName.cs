/*
 * A read-only authored fighter name with an integer Position, a Quality and a float Probability.
 */
using System;
using Treatfighter.Models;

namespace TreatFighterCalculator.Models
{
    public interface IAuthoredFighterName
    {
        System.Guid AuthoredId { get; }
        string Name { get; }
        int Position { get; }
        Quality Quality { get; }
        float Probability { get; }

    }
}
