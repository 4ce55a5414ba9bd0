/*
 * An authored recipe that extends IRecipe with a Guid identity. It references an animation, a
 * fighter type and move blueprints by Guid, and lists armor pieces and required candy amounts. It
 * also carries a duration, a Quality and an account-bound flag.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using TreatFighterCalculator.Models;

namespace Treatfighter.Models
{
    public interface IAuthoredRecipe : IRecipe
    {
        Guid AuthoredId { get; }
        Guid AnimationId { get; }
        List<IAuthoredArmor> Armor { get; }
        string Name { get; }
        int Duration { get; }
        Guid FighterType { get; }
        List<Guid> Moves { get; }
        Quality Quality { get; }
        bool IsAccountBound { get; }
        List<IAuthoredCandyAmount> RequiredCandy { get; }
    }
}
