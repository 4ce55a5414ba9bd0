/*
 * A read-only authored tournament giving its team count and size, join cost, Sweetness range and
 * reward Quality cap. It also has two rewards tables with their roll counts: a base table and one
 * for the winner.
 */
using System;

namespace Treatfighter.Models
{
    public interface IAuthoredTournament
    {
        Guid AuthoredId { get; }
        string Name { get; }
        int Duration { get; }
        int TeamCount { get; }
        int TeamSize { get; }
        int JoinCost { get; }
        Sweetness MinSweetness { get; }
        Sweetness MaxSweetness { get; }
        Quality MaxRewardQuality { get; }
        Guid BaseRewardsTableId { get; }
        int BaseRollCount { get; }
        Guid WinnerRewardsTableId { get; }
        int WinnerRollCount { get; }
    } 
}
