/*
 * A read-only authored move blueprint that ties a named move to a candy type Guid, a Quality and a
 * MoveType.
 */
using System;
using Treatfighter.Models;

namespace TreatFighterCalculator.Models
{
    public interface IAuthoredFighterMoveBlueprint
    {
        System.Guid AuthoredId { get; }
        string Name { get; }
        System.Guid CandyType { get; }
        Quality Quality { get; }
        MoveType MoveType { get; }
    }
}
