/*
 * A read-only authored sweetener giving its price, duration and cook cost, the Sweetness it
 * requires, and the reward choices it offers as IAuthoredSweetenerRewardChoice entries.
 */
using System;
using System.Collections.Generic;
using Treatfighter.Models;

namespace TreatFighterCalculator.Models
{
    public interface IAuthoredSweetener
    {
        System.Guid AuthoredId { get; }
        string Name { get; }
        string Description { get; }
        int Price { get; }
        int Duration { get; }
        int CookCost { get; }
        Sweetness RequiredSweetness { get; }
        List<IAuthoredSweetenerRewardChoice> RewardChoices { get; }
    }
}
