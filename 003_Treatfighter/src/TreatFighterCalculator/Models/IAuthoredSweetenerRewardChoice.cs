/*
 * One reward option of an authored sweetener. It has three reward-table Guids (base, armor, move),
 * each paired with a roll count, plus the candy it requires as Guid keys mapped to integer
 * amounts.
 */
using System;
using System.Collections.Generic;

namespace TreatFighterCalculator.Models
{
    public interface IAuthoredSweetenerRewardChoice
    {
        string Description { get; }
        System.Guid RewardsTableId { get; }
        int BaseRollCount { get; }
        System.Guid ArmorRewardsTableId { get; }
        int ArmorRollCount { get; }
        System.Guid MoveRewardsTableId { get; }
        int MoveRollCount { get; }
        Dictionary<System.Guid, int> RequiredCandy { get; }
    }
}
