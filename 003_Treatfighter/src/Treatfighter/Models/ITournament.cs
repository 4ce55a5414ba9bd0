/*
 * A runtime tournament seen as a named activity. It exposes capacity (team count, joined teams,
 * team size, open slots), entry rules (Sweetness range, join cost), its base and winner rewards
 * tables, and results and rewards for the current player.
 */
using ChimaeraPlatform.Interfaces;
using ChimaeraPlatform.Models;
using System.Collections.Generic;
using TreatFighterCalculator.Models;

namespace Treatfighter.Models
{
    public interface ITournament : IActivity, INamed
    {
        int TeamCount { get; }
        int TeamsJoinedCount { get; }
        int TeamSize { get; }
        Sweetness MinSweetness { get; }
        Sweetness MaxSweetness { get; }
        Quality MaxRewardQuality { get; }
        int OpenSlots { get; }
        int JoinCost { get; }

        /// <summary>
        /// The number of reward rolls depends on whether the rewards go to the winner, matching the
        /// split between the base and winner tables.
        /// </summary>
        int GetRewardRollCount(bool forWinner);

        ActivityRewardsTable BaseRewardsTable { get; }
        ActivityRewardsTable WinnerRewardsTable { get; }
        IEnumerable<TournamentFighterResult> CurrentPlayerFighterResults { get; }
        bool DidCurrentPlayerWin { get; }
        IEnumerable<ActivityRewardInstance> CurrentPlayerRewards { get; }
        IEnumerable<ActivityRewardInstance> CurrentPlayerCandyRewards { get; }
        IEnumerable<ActivityRewardInstance> CurrentPlayerRecipeRewards { get; }
        string WinnerId { get; }
        bool IsCurrentPlayerParticipating { get; }
        TournamentBlueprint Blueprint { get; }
        IEnumerable<Fighter> Fighters { get; }
    }
}
