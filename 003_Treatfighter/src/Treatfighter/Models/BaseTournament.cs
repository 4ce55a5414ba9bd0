/*
 * Base class for tournament activities, adding tournament settings and per-player views on top of
 * TreatfighterActivity. Subclasses supply the Blueprint and the Fighters; the remaining settings
 * are virtual so they can be overridden. The reward tables are marked SQLite.Ignore, so they are
 * not stored as columns. The current-player properties query storage each time they are read. They
 * filter reward instances by this tournament and player, and they fold MatchResult rows into one
 * summary per fighter.
 */
namespace Treatfighter.Models
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Newtonsoft.Json;
    using TreatFighterCalculator;
    using TreatFighterCalculator.Models;
    using SQLite;
    using ChimaeraPlatform.Interfaces;
    using ChimaeraPlatform.Models;
    using ChimaeraPlatform.Storage;

    public abstract class BaseTournament
        : TreatfighterActivity, ITournament
    {
        #region Tournament Interface

        public abstract TournamentBlueprint Blueprint { get; }

        public virtual int TeamCount { get; set; }

        public virtual int TeamsJoinedCount { get; set; }

        public virtual int TeamSize { get; set; }

        public virtual Sweetness MinSweetness { get; set; }

        public virtual Sweetness MaxSweetness { get; set; }

        public virtual Quality MaxRewardQuality { get; set; }

        public virtual int WinnerRollCount { get; set; }

        [SQLite.Ignore]
        public override ActivityRewardsTable BaseRewardsTable { get; set; }

        [SQLite.Ignore]
        public virtual ActivityRewardsTable WinnerRewardsTable { get; set; }

        public virtual int JoinCost { get; set; }

        /// <summary>
        /// Reads as null and discards writes unless overridden, so in this class
        /// DidCurrentPlayerWin compares the current player's id against null.
        /// </summary>
        public virtual string WinnerId { get => null; set { } }

        #endregion
        #region ITournament

        [Ignore]
        public bool IsCurrentPlayerParticipating => this.GetIsParticipating(ChimaeraPlayer.Current);

        /// <summary>
        /// Example: TeamCount 8 with 5 teams joined leaves 3 open slots.
        /// </summary>
        [Ignore]
        public virtual int OpenSlots => this.TeamCount - this.TeamsJoinedCount;

        [Ignore]
        public virtual int TeamsJoined => this.TeamsJoinedCount;

        [Ignore]
        public bool DidCurrentPlayerWin => this.WinnerId == ChimaeraPlayer.Current.Id;

        [Ignore]
        public abstract IEnumerable<Fighter> Fighters { get; }

        /// <summary>
        /// Both filtered lists go through CurrentPlayerRewards, so each read runs its storage query
        /// again.
        /// </summary>
        [Ignore]
        public IEnumerable<ActivityRewardInstance> CurrentPlayerCandyRewards =>
            this.CurrentPlayerRewards.Where(ar => ar.Type == RewardType.Candy);

        [Ignore]
        public IEnumerable<ActivityRewardInstance> CurrentPlayerRecipeRewards =>
            this.CurrentPlayerRewards.Where(ar => ar.Type == RewardType.CraftedRecipe || ar.Type == RewardType.GeneratedRecipe);

        [Ignore]
        public IEnumerable<ActivityRewardInstance> CurrentPlayerRewards
        {
            get
            {
                // Matches on this tournament's Id and the current player's id, so other players'
                // rewards never appear.
                return StorageService.Load<ActivityRewardInstance>((ar) =>
                        ar.TournamentId == this.Id &&
                        ar.PlayerId == ChimaeraPlayer.Current.Id);
            }
        }

        public IEnumerable<TournamentFighterResult> CurrentPlayerFighterResults
        {
            get
            {
                var currentPlayerId = ChimaeraPlayer.Current.Id;
                var results =
                    StorageService.Load<MatchResult>(
                        r => r.TournamentInstanceId == this.Id &&
                        r.PlayerId == currentPlayerId);

                // Keyed by FighterId, so a fighter with several matches gets one combined entry.
                var updatedResults = new Dictionary<int, TournamentFighterResult>();
                foreach (var result in results)
                {
                    if (!updatedResults.ContainsKey(result.FighterId))
                    {
                        // Created on the fighter's first result, using that result's Fighter.
                        updatedResults[result.FighterId] = new TournamentFighterResult
                        (result.Fighter, this.Id);
                    }

                    // Example: a win worth +10 and a loss worth -4 give RatingDelta 6 with Wins 1
                    // and Losses 1.
                    updatedResults[result.FighterId].RatingDelta += result.RatingDelta;

                    // A result type other than these three adds only its rating delta.
                    switch (result.Result)
                    {
                        case MatchResultType.Lose:
                            updatedResults[result.FighterId].Losses++;
                            break;

                        case MatchResultType.Draw:
                            updatedResults[result.FighterId].Draws++;
                            break;

                        case MatchResultType.Win:
                            updatedResults[result.FighterId].Wins++;
                            break;
                    }
                }
                return updatedResults.Values;
            }
        }

        #endregion

        /// <summary>
        /// Winners roll WinnerRollCount times; everyone else uses BaseRollCount from the base
        /// activity.
        /// </summary>
        public int GetRewardRollCount(bool forWinner) =>
            forWinner ? WinnerRollCount : BaseRollCount;
    }
}
