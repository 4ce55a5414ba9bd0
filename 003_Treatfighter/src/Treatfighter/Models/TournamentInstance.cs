/*
 * Runs one tournament's lifecycle against storage. Its settings are read from the blueprint row
 * named by TournamentBlueprintId. Resolve plays every cross-team fighter pairing and writes
 * MatchResult rows, reward claims, loot and inventory counters, then releases the fighters and
 * marks the tournament Done. Reverse uses the rating delta and original sweetness stored in each
 * MatchResult to restore the fighters, puts them back into the tournament and returns it to Full.
 * Disband releases the fighters without playing and deletes the instance, and the extension
 * methods check the teams against the blueprint's size and count.
 */
using ChimaeraPlatform;
using ChimaeraPlatform.Interfaces;
using ChimaeraPlatform.Models;
using ChimaeraPlatform.Storage;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;
using System;
using System.Collections.Generic;
using System.Linq;
using Treatfighter;
using Treatfighter.Interfaces;
using TreatFighterCalculator.Models;

namespace Treatfighter.Models
{
    [Table("TournamentInstances")]
    /// <summary>
    /// A group of characters joined for a tournament.
    /// </summary>
    public class TournamentInstance : BaseTournament, IResolvable
    {
        [ForeignKey(typeof(TournamentBlueprint))]
        [JsonRequired]
        public int TournamentBlueprintId { get; set; }

        [Ignore]
        public override TournamentBlueprint Blueprint => StorageService.Single<TournamentBlueprint>(TournamentBlueprintId, true, false);

        public IEnumerable<TournamentTeam> Teams => this.GetTeams();

        [Ignore]
        public override IEnumerable<Fighter> Fighters => StorageService.Load<Fighter>(f => f.TournamentInstanceId == this.Id, false);

        [Ignore]
        public override int TeamCount => Blueprint.TeamCount;

        [Ignore]
        public override int TeamSize => Blueprint.TeamSize;

        [Ignore]
        public override Sweetness MaxSweetness => Blueprint.MaxSweetness;

        [Ignore]
        public override Sweetness MinSweetness => Blueprint.MinSweetness;

        public override string WinnerId { get; set; }

        [Ignore]
        public override int WinnerRollCount => Blueprint.WinnerRollCount;

        [Ignore]
        public override int BaseRollCount => Blueprint.BaseRollCount;

        [Ignore]
        public override int Duration => Blueprint.Duration;

        public override int JoinCost => Blueprint.JoinCost;

        [Ignore]
        public override string Name => Blueprint.Name;

        [Ignore]
        public override ActivityRewardsTable WinnerRewardsTable => Blueprint.WinnerRewardsTable;

        [Ignore]
        public override ActivityRewardsTable BaseRewardsTable => Blueprint.BaseRewardsTable;

        [Ignore]
        public override Quality MaxRewardQuality => Blueprint.MaxRewardQuality;

        [Ignore]
        public bool IsReadyToResolve => State == ActivityState.Full && GetRemainingBlocks() <= 0;

        [Ignore]
        public bool IsReadyToReverse => State == ActivityState.Done && GetResolvedOnBlock() == Chimaera.CurrentBlockHeight;

        [Ignore]
        public override int TeamsJoinedCount => State == ActivityState.Done ? TeamCount : Teams.Count();

        public void Resolve(TreatfighterGameState state)
        {
            Logger.Log($"[Tournament.Resolve] Completing Tournament {Id}");

            // An unsaved instance has no Id that results, claims and rewards could point to, so
            // resolution is refused and only an error is logged.
            if (StorageService.IsPersistent(this))
            {
                var teamIndex = 0;
                var teams = Teams;

                // Pairs each fighter only with fighters of later teams, so teammates never meet
                // and each cross-team pair occurs once; for example, 3 teams of 2 give 2×4 + 2×2 =
                // 12 pairs.
                var participants = teams.SelectMany(t =>
                {
                    // ++teamIndex runs once per team as SelectMany reaches it, so team 0 skips one
                    // team, team 1 skips two, and so on.
                    var opponents = teams.Skip(++teamIndex).SelectMany(ot => ot);

                    return t.SelectMany(f => opponents.Select(o => FighterPair.Create(f, o)));
                })
                                        .ToList();

                Logger.Log($"[Tournament.Resolve] Generated {participants.Count()} fighter pairs.");

                var playerIds = new List<string>();

                var claims = new List<UnclaimedTournamentReward>();

                Func<Fighter, MatchResultType, int, Sweetness, MatchResult> createResult = (f, w, r, s) =>
                    new MatchResult { FighterId = f.Id, TournamentInstanceId = f.TournamentInstanceId, PlayerId = f.InventoryId, Result = w, RatingDelta = r, OriginalSweetness = s };

                // Deferred: the matches, saves and the filling of playerIds and claims only happen
                // when results is enumerated by InsertAll below.
                var results = participants.SelectMany(p =>
                {
                    // Moves may not be loaded with the fighter, so children are loaded on demand
                    // before shuffling.
                    if (p.rhs.Moves == null) { p.rhs.LoadChildren(false); }
                    if (p.lhs.Moves == null) { p.lhs.LoadChildren(false); }

                    var rhs = Entropy.Shuffle(p.rhs.Moves.ToList());
                    var lhs = Entropy.Shuffle(p.lhs.Moves.ToList());

                    var lhsMatchCount = 0f;
                    var rhsMatchCount = 0f;

                    // Only the first length positions are compared. The surplus moves of the
                    // longer side are added to the counter that favours that fighter, e.g. lhs
                    // with 3 moves against rhs with 5 starts lhsMatchCount at 2.
                    var length = rhs.Count();
                    if (lhs.Count() < rhs.Count())
                    {
                        length = lhs.Count();
                        lhsMatchCount += rhs.Count() - lhs.Count();
                    }
                    else { rhsMatchCount += lhs.Count() - rhs.Count(); }

                    // lhsMatchCount takes the score of the move from the rhs list executed against
                    // the move from the lhs list, and rhsMatchCount its complement, so each
                    // position adds exactly 1 point in total.
                    for (var i = 0; i < length; i++)
                    {
                        var lMove = rhs[i];
                        var rMove = lhs[i];

                        var lMoveScore = lMove.ExecuteAgainst(rMove);
                        lhsMatchCount += lMoveScore;
                        rhsMatchCount += (1.0f - lMoveScore);
                    }

                    // 0 is lhs win (lhsMatchCount smaller), 1 is draw (exactly equal counts), 2 is
                    // lhs loss (lhsMatchCount larger).
                    var loser = 0;

                    if (Math.Abs(lhsMatchCount - rhsMatchCount) == 0)
                    {
                        loser = 1;
                    }
                    else if (lhsMatchCount > rhsMatchCount)
                    {
                        loser = 2;
                    }

                    var lhsResult = MatchResultType.Win;
                    var rhsResult = MatchResultType.Lose;

                    switch (loser)
                    {
                        case 0: 
                            lhsResult = MatchResultType.Win;
                            rhsResult = MatchResultType.Lose;
                            break;
                        case 1:
                            lhsResult = MatchResultType.Draw;
                            rhsResult = MatchResultType.Draw;
                            break;
                        case 2:
                            lhsResult = MatchResultType.Lose;
                            rhsResult = MatchResultType.Win;
                            break;
                    }

                    // Maps results to Elo scores: win 1, loss 0, draw 0.5.
                    Func<MatchResultType, float> f = result => result == MatchResultType.Win ? 1.0f : result == MatchResultType.Lose ? 0.0f : 0.5f;

                    var eloRating = new EloRating(p.lhs.Rating, p.rhs.Rating, f(lhsResult), f(rhsResult));
                    var newRatings = eloRating.GetNewRatings();

                    // Old ratings are kept so the deltas can be taken after clamping to 0 and
                    // rounding; Reverse subtracts exactly these stored deltas.
                    var lhsRatingDelta = p.lhs.Rating;
                    var rhsRatingDelta = p.rhs.Rating;

                    p.lhs.Rating = Convert.ToInt32(Math.Round(Math.Max(0, newRatings[0])));
                    p.rhs.Rating = Convert.ToInt32(Math.Round(Math.Max(0, newRatings[1])));

                    lhsRatingDelta = p.lhs.Rating - lhsRatingDelta;
                    rhsRatingDelta = p.rhs.Rating - rhsRatingDelta;

                    // Every pairing counts as a match; a draw adds to neither MatchesWon nor
                    // MatchesLost.
                    ++p.lhs.TotalMatches;
                    ++p.rhs.TotalMatches;

                    if (lhsResult == MatchResultType.Win) { ++p.lhs.MatchesWon; }
                    else if (lhsResult == MatchResultType.Lose) { ++p.lhs.MatchesLost; }
                    
                    if (rhsResult == MatchResultType.Win) { ++p.rhs.MatchesWon; }
                    else if (rhsResult == MatchResultType.Lose) { ++p.rhs.MatchesLost; }

                    // Captured before any sweetness change. UpdateSweetness only runs when
                    // fighters are released below, so Reverse can restore this value.
                    var leftSweetness = p.lhs.Sweetness;
                    var rightSweetness = p.rhs.Sweetness;
                  
                    p.lhs.Save();
                    p.rhs.Save();

                    // One reward claim is created per player the first time any of their fighters
                    // appears, however many pairings they have.
                    if (!playerIds.Contains(p.lhs.InventoryId))
                    {
                        playerIds.Add(p.lhs.InventoryId);
                        claims.Add(new UnclaimedTournamentReward(Id, p.lhs.InventoryId));
                    }

                    if (!playerIds.Contains(p.rhs.InventoryId))
                    {
                        playerIds.Add(p.rhs.InventoryId);
                        claims.Add(new UnclaimedTournamentReward(Id, p.rhs.InventoryId));
                    }

                    return new[] { createResult(p.lhs, lhsResult, lhsRatingDelta, leftSweetness), createResult(p.rhs, rhsResult, rhsRatingDelta, rightSweetness) };

                });
                results.InsertAll();
                // claims only holds anything after results has been enumerated, so it must be
                // inserted after the line above.
                claims.InsertAll();

                // CalculateWinner reads the MatchResult rows from storage, so it must follow
                // results.InsertAll. It must also come before the loot loop, which picks the
                // winner's table by WinnerId.
                this.WinnerId = this.CalculateWinner();

                foreach (var playerId in playerIds)
                {
                    var player = StorageService.Single<ChimaeraPlayer>(playerId, false, false);

                    RollLootForPlayer(player).InsertAll();

                    var inventory = player.GetInventory();
                    ++inventory.TournamentsCompleted;

                    if (playerId == this.WinnerId) { ++inventory.TournamentsWon; }

                    inventory.Save();
                    player.UpdatePrestige();
                }

                Logger.Log($"[Tournament.Resolve] Winner calculated. Congratulations goes to {WinnerId}.");

                
                // Sweetness is recalculated only here, after all matches, and the fighter's id is
                // reset to 0 so it leaves this tournament.
                foreach (var fighter in Fighters)
                {
                    fighter.Status = FighterStatus.Available;
                    fighter.UpdateSweetness();
                    fighter.TournamentInstanceId = 0;
                    fighter.Save();
                }

                Logger.Log($"[Tournament.Resolve] {Name} {Id} has been disbanded; {Fighters.Count()} fighters remaining.");

                // Done is what IsReadyToReverse and TeamsJoinedCount test for.
                State = ActivityState.Done;
                this.Save();
            }
            else { Logger.LogError($"[Tournament.Resolve] Can't resolve before it is persisted {Id} BP: {TournamentBlueprintId}"); }
        }

        public void Reverse(TreatfighterGameState state)
        {
            // Reverse undoes Resolve using the stored rows. It relies on WinnerId still holding
            // the old winner until the inventory loop below has run.
            var claimables = StorageService.Load<UnclaimedTournamentReward>(u => u.TournamentId == this.Id, false);
            claimables.DestroyAll(false);

            var results = StorageService.Load<MatchResult>(r => r.TournamentInstanceId == this.Id, false);

            var fighterIds = results.Select(r => r.FighterId).Distinct();
            // Only fighters that have a MatchResult are restored; fightersById assumes every
            // result's fighter is still in storage.
            var fighters = StorageService.Load<Fighter>(f => fighterIds.Contains(f.Id), false);
            var fightersById = fighters.ToDictionary(f => f.Id);

            var rewards = StorageService.Load<ActivityRewardInstance>(r => r.TournamentId == this.Id, false);

            var allPlayerIds = fighters.Select(f => f.InventoryId).Distinct();

            // Rewards are unrolled in the reverse of their loaded order before their rows are
            // deleted.
            rewards.Reverse().ForEach(r => r.Unroll());
            rewards.DestroyAll(false);

            foreach (var result in results)
            {
                // Subtracting the stored delta undoes the clamped, rounded rating change exactly;
                // a fighter with several results has each delta removed in turn.
                fightersById[result.FighterId].Rating -= result.RatingDelta;
                fightersById[result.FighterId].Sweetness = result.OriginalSweetness;

                if (result.Result == MatchResultType.Lose)
                {
                    --fightersById[result.FighterId].MatchesLost;
                }
                else if (result.Result == MatchResultType.Win)
                {
                    --fightersById[result.FighterId].MatchesWon;
                }

                --fightersById[result.FighterId].TotalMatches;
            }

            // Puts fighters back into the tournament so its Fighters query and the Full state
            // agree again.
            fighters.Do(f =>
            {
                f.Status = FighterStatus.Tournament;
                f.TournamentInstanceId = this.Id;
            }).SaveAll();

            results.DestroyAll(false);

            foreach (var playerId in allPlayerIds)
            {
                var player = StorageService.Single<ChimaeraPlayer>(playerId, false, false);

                var inventory = player.GetInventory();
                --inventory.TournamentsCompleted;

                // Matches the increment in Resolve, so it must run before WinnerId is cleared
                // below.
                if (playerId == this.WinnerId) { --inventory.TournamentsWon; }

                inventory.Save();
                player.UpdatePrestige();
            }

            this.WinnerId = "";
            this.State = ActivityState.Full;
            this.Save();

            Logger.Log($"[Tournament.Reverse] Reversed {Id} f: {fighters.Count()} res: {results.Count()} rew: {rewards.Count()}");
        }

        /// <summary>
        /// Releases fighters without touching ratings, sweetness or results, then deletes the
        /// instance.
        /// </summary>
        public void Disband()
        {
            foreach (var fighter in Fighters)
            {
                fighter.Status = FighterStatus.Available;
                fighter.TournamentInstanceId = 0;
                fighter.Save();
            }

            Logger.Log($"[Tournament.Resolve] {Name} {Id} has been disbanded; {Fighters.Count()} fighters remaining.");

            this.Delete();
        }

        public IEnumerable<MatchResult> GetCurrentPlayerFighterResults()
        {
            return Enumerable.Empty<MatchResult>();
        }

        private IEnumerable<ActivityRewardInstance> RollLootForPlayer(ChimaeraPlayer player)
        {
            var rollCount = BaseRollCount;
            var table = BaseRewardsTable;
            // The winning player uses the winner roll count and table, and all others use the base
            // ones.
            if (WinnerId == player.Id)
            {
                rollCount = WinnerRollCount;
                table = WinnerRewardsTable;
            }

            var rewards = new List<ActivityRewardInstance>();
            // A missing table gives no loot and only a warning, so resolution still completes.
            if (table == null)
            {
                Logger.LogWarning("[RollLootForPlayer] No loot table found!");
                return rewards;
            }

            // Each roll may add several instances, e.g. BaseRollCount 2 calls Roll twice and
            // concatenates the results.
            for (var i = 0; i < rollCount; i++) { rewards.AddRange(table.Roll(this, player)); }

            Logger.Log($"[Tournament.Resolve] Rolled {rewards.Count} sweet rewards for {player.Id}.");

            return rewards;
        }

        /// <summary>
        /// Scores players, not fighters: a win adds 1 and a draw 0.5 across all their fighters'
        /// results. It returns null when there are no results or every score is 0.
        /// </summary>
        public string CalculateWinner()
        {
            string id = null;

            var results = StorageService.Load<MatchResult>(r => r.TournamentInstanceId == this.Id, false);

            var scores = new Dictionary<string, float>();

            foreach (var result in results)
            {
                if (!scores.ContainsKey(result.PlayerId)) { scores[result.PlayerId] = 0f; }
                if (result.Result == MatchResultType.Draw) { scores[result.PlayerId] += 0.5f; }
                if (result.Result == MatchResultType.Win) { scores[result.PlayerId] += 1.0f; }
            }

            var score = 0.0f;

            // Strict > means that on equal scores the key met first in enumeration keeps the lead.
            foreach (var key in scores.Keys)
            {
                if (scores[key] > score)
                {
                    score = scores[key];
                    id = key;
                }
            }

            return id;
        }

        /// <summary>
        /// Holds the two fighters of one pairing; the matching code updates the fighters it
        /// references, not copies of them.
        /// </summary>
        private struct FighterPair
        {
            internal Fighter lhs;
            internal Fighter rhs;

            internal static FighterPair Create(Fighter lhs, Fighter rhs)
            {
                return new FighterPair { lhs = lhs, rhs = rhs };
            }
        }
    }

    public static class TournamentInstanceExtensions
    {
        /// <summary>
        /// False when there are no teams or no blueprint. Otherwise every team must have exactly
        /// TeamSize fighters; the number of teams is not checked.
        /// </summary>
        public static bool GetIsAllTeamsFilled(this TournamentInstance instance)
        {
            var defs = instance.GetTeams().ToList();

            if (defs.Count == 0) { return false; }
                        
            var bp = instance.Blueprint;
            return bp != null && defs.All(t => t.Count == bp.TeamSize);
        }

        /// <summary>
        /// False when there are no teams or no blueprint; otherwise true only when the team count
        /// equals the blueprint's TeamCount.
        /// </summary>
        internal static bool GetIsTeamCountFilled(this TournamentInstance instance)
        {
            var defs = instance.GetTeams().ToList();

            if (defs.Count == 0) { return false; }

            var bp = instance.Blueprint;
            return bp != null && defs.Count == bp.TeamCount;
        }
    }
}
