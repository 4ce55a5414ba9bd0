/*
 * One entry of a rewards table. Its RewardType decides which reference field applies, and it also
 * carries a quantity and an integer weight.
 */
using System;

namespace Treatfighter.Models
{
    public interface IActivityReward
    {
        RewardType Type { get; }
        Quality GeneratedRecipeQuality { get; }
        Guid CraftedRecipeId { get; }
        Guid MoveId { get; }
        ArmorType ArmorType { get; }
        Guid AnimationId { get; }
        Guid CandyType { get; }
        Guid ListTableId { get; }
        int Quantity { get; }
        int Weight { get; }
    }
}
