/*
 * Stores tournament blueprints in SQLite and moves authored tournament data between an
 * IAuthoredTournament, JSON files, submitted commands and the local database.
 * CreateAuthoredTournament and UpdateAuthoredTournament both copy an IAuthoredTournament into an
 * AuthoredTournament: the first writes it to a file and the second submits it as a command.
 * DeleteAuthoredTournament submits only the Guid. Update looks up the blueprint by AuthoredId and
 * either inserts a new one or changes the existing one through UndoLog, mapping reward-table Guids
 * to local integer ids. Three small tables record tournament entries, departures and unclaimed
 * rewards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ChimaeraPlatform;
using ChimaeraPlatform.Interfaces;
using ChimaeraPlatform.Models;
using ChimaeraPlatform.Storage;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;
using Treatfighter.Commands;
using Treatfighter.Interfaces;
using Treatfighter.Utilities;

namespace Treatfighter.Models
{
    /// <summary>
    /// A blueprint serves as the template tournament itself, so its per-instance members return
    /// fixed values and are marked Ignore so they get no SQLite column.
    /// </summary>
    [Table ("TournamentBlueprints")]
    public class TournamentBlueprint : BaseTournament, ITournament, IActivity, INamed, IAuthored
    {
        /// <summary>
        /// These hold integer ids of local ActivityRewardsTable rows. On a newly created blueprint
        /// they stay 0 when Update finds no table with the matching authored Guid.
        /// </summary>
        [ForeignKey (typeof (ActivityRewardsTable))]
        public int BaseRewardsTableId { get; set; }
        [ForeignKey (typeof (ActivityRewardsTable))]
        public int WinnerRewardsTableId { get; set; }
        /// <summary>
        /// This is the Guid shared with AuthoredTournament, and Update matches on it to decide
        /// between inserting a row and changing one.
        /// </summary>
        public Guid AuthoredId { get; set; }

        /// <summary>
        /// A blueprint has no joined teams and no fighters, has a start block of -1, and always
        /// reports the Created state.
        /// </summary>
        [Ignore]
        public override int TeamsJoinedCount { get { return 0; }}
        [Ignore]
        public int StartBlock { get { return -1; }}
        [Ignore]
        public override ActivityState State { get { return ActivityState.Created; }}
        /// <summary>
        /// It returns itself, so code that reads Blueprint from any ITournament also works when
        /// given a blueprint.
        /// </summary>
        [Ignore]
        public override TournamentBlueprint Blueprint { get { return this; }}
        [Ignore]
        public override IEnumerable<Fighter> Fighters { get { return Enumerable.Empty<Fighter>(); }}
        /// <summary>
        /// The table is looked up by integer id on every read, and nothing is cached.
        /// </summary>
        [Ignore]
        public override ActivityRewardsTable BaseRewardsTable { get { return StorageService.Single<ActivityRewardsTable> (BaseRewardsTableId); } }
        [Ignore]
        public override ActivityRewardsTable WinnerRewardsTable { get { return StorageService.Single<ActivityRewardsTable> (WinnerRewardsTableId); } }
        public override int JoinCost { get; set; }

        /// <summary>
        /// The data is copied into the concrete class so that only the JsonProperty-mapped fields
        /// are written, under their short keys.
        /// </summary>
        public static void CreateAuthoredTournament (IAuthoredTournament authoredTournament, string filePath)
        {
            try
            {
                AuthoredTournament authtournament = new AuthoredTournament
                {
                    AuthoredId = authoredTournament.AuthoredId,
                    Name = authoredTournament.Name,
                    Duration = authoredTournament.Duration,
                    TeamCount = authoredTournament.TeamCount,
                    TeamSize = authoredTournament.TeamSize,
                    MinSweetness = authoredTournament.MinSweetness,
                    MaxSweetness = authoredTournament.MaxSweetness,
                    MaxRewardQuality = authoredTournament.MaxRewardQuality,
                    BaseRewardsTableId = authoredTournament.BaseRewardsTableId,
                    BaseRollCount = authoredTournament.BaseRollCount,
                    WinnerRewardsTableId = authoredTournament.WinnerRewardsTableId,
                    WinnerRollCount = authoredTournament.WinnerRollCount,
                    JoinCost = authoredTournament.JoinCost
                };

                var tournamentJsonString = JsonConvert.SerializeObject (authtournament, Formatting.Indented);
                DataImporter.SaveResource (tournamentJsonString, filePath);
            }
            catch (Exception exception)
            {
                // Any failure in serialising or saving is logged and swallowed, so the caller gets
                // no exception or return value saying the file was not written.
                Logger.LogError (string.Format("CreateAuthoredTournament: {0}", exception));
            }
        }

        /// <summary>
        /// This builds the same copy as CreateAuthoredTournament but sends it as an
        /// UpdateTournament command instead of writing it to disk, so no database change happens in
        /// this method.
        /// </summary>
        public static void UpdateAuthoredTournament (IAuthoredTournament authoredTournament)
        {
            Logger.Log("[UpdateAuthoredTournament] Updating tournament! " + authoredTournament.Name);
            AuthoredTournament newAuthoredTournament = new AuthoredTournament
            {
                AuthoredId = authoredTournament.AuthoredId,
                Name = authoredTournament.Name,
                Duration = authoredTournament.Duration,
                TeamCount = authoredTournament.TeamCount,
                TeamSize = authoredTournament.TeamSize,
                MinSweetness = authoredTournament.MinSweetness,
                MaxSweetness = authoredTournament.MaxSweetness,
                MaxRewardQuality = authoredTournament.MaxRewardQuality,
                BaseRewardsTableId = authoredTournament.BaseRewardsTableId,
                BaseRollCount = authoredTournament.BaseRollCount,
                WinnerRewardsTableId = authoredTournament.WinnerRewardsTableId,
                WinnerRollCount = authoredTournament.WinnerRollCount,
                JoinCost = authoredTournament.JoinCost
            };

            Command.Submit (TreatfighterCommand.UpdateTournament, newAuthoredTournament);
        }

        /// <summary>
        /// The command carries only the authored Guid, not a blueprint.
        /// </summary>
        public static void DeleteAuthoredTournament (Guid tournamentId)
        {
            Logger.Log(string.Format("[DeleteAuthoredTournament] Deleting Tournament {0}", tournamentId));
            Command.Submit (TreatfighterCommand.DeleteTournament, tournamentId);
        }

        /// <summary>
        /// Applies authored data to the local database by inserting a blueprint when none has this
        /// AuthoredId, otherwise changing the existing one field by field. The index is passed
        /// through to every UndoLog call.
        /// </summary>
        public static void Update (AuthoredTournament authoredTournament, int index)
        {
            TournamentBlueprint tournament = StorageService.Single<TournamentBlueprint> (
                                                 t => t.AuthoredId == authoredTournament.AuthoredId);
            
            // When no stored blueprint has this Guid, one is built from the authored fields. The
            // reward-table ids are set separately below because they need a lookup.
            if (tournament == null)
            {
                tournament = new TournamentBlueprint
                {
                    AuthoredId = authoredTournament.AuthoredId,
                    Name = authoredTournament.Name,
                    Duration = authoredTournament.Duration,
                    TeamCount = authoredTournament.TeamCount,
                    TeamSize = authoredTournament.TeamSize,
                    MinSweetness = authoredTournament.MinSweetness,
                    MaxSweetness = authoredTournament.MaxSweetness,
                    MaxRewardQuality = authoredTournament.MaxRewardQuality,
                    BaseRollCount = authoredTournament.BaseRollCount,
                    WinnerRollCount = authoredTournament.WinnerRollCount,
                    JoinCost = authoredTournament.JoinCost
                };

                // To turn the Guid into an id, find the ActivityRewardsTable whose AuthoredId
                // equals the authored reference and store its integer Id; if none exists, the id
                // is left at 0.
                var baseRewardsTable = StorageService.Single<ActivityRewardsTable> (t => t.AuthoredId == authoredTournament.BaseRewardsTableId);
                if (baseRewardsTable != null)
                    tournament.BaseRewardsTableId = baseRewardsTable.Id;
                var winnerRewardsTable = StorageService.Single<ActivityRewardsTable> (t => t.AuthoredId == authoredTournament.WinnerRewardsTableId);
                if (winnerRewardsTable != null)
                    tournament.WinnerRewardsTableId = winnerRewardsTable.Id;
                // The addition is recorded in UndoLog, with the same index, before the row is
                // inserted.
                UndoLog.Added (tournament, index);
                tournament.Insert ();
            }
            else
            {
                // AuthoredId is assigned directly and already equals the lookup key, while every
                // other field goes through UndoLog.Do by property name.
                tournament.AuthoredId = authoredTournament.AuthoredId;
                UndoLog.Do (tournament, "Name", authoredTournament.Name, index);
                UndoLog.Do (tournament, "Duration", authoredTournament.Duration, index);
                UndoLog.Do (tournament, "TeamCount", authoredTournament.TeamCount, index);
                UndoLog.Do (tournament, "TeamSize", authoredTournament.TeamSize, index);
                UndoLog.Do (tournament, "MinSweetness", (int)authoredTournament.MinSweetness, index);
                UndoLog.Do (tournament, "MaxSweetness", (int)authoredTournament.MaxSweetness, index);
                UndoLog.Do (tournament, "MaxRewardQuality", (int)authoredTournament.MaxRewardQuality, index);
                UndoLog.Do (tournament, "BaseRollCount", authoredTournament.BaseRollCount, index);
                UndoLog.Do (tournament, "WinnerRollCount", authoredTournament.WinnerRollCount, index);
                UndoLog.Do (tournament, "JoinCost", authoredTournament.JoinCost, index);

                // When no rewards table matches the Guid, no UndoLog.Do call is made and the
                // blueprint keeps its previous table id.
                var baseRewardsTable = StorageService.Single<ActivityRewardsTable> (t => t.AuthoredId == authoredTournament.BaseRewardsTableId);
                if (baseRewardsTable != null)
                    UndoLog.Do (tournament, "BaseRewardsTableId", baseRewardsTable.Id, index);
                var winnerRewardsTable = StorageService.Single<ActivityRewardsTable> (t => t.AuthoredId == authoredTournament.WinnerRewardsTableId);
                if (winnerRewardsTable != null)
                    UndoLog.Do (tournament, "WinnerRewardsTableId", winnerRewardsTable.Id, index);

                // This calls Save rather than Insert because the row already exists in storage.
                tournament.Save ();
            }
        }
    }

    /// <summary>
    /// Links a fighter to a tournament instance, with an Index value stored alongside.
    /// </summary>
    [Table ("TournamentEntryBreadcrumbs")]
    public class TournamentEntryBreadcrumb : AutoIncrementedTable
    {
        [ForeignKey (typeof (TournamentInstance))]
        public int TournamentId { get; set; }
        [ForeignKey (typeof (Fighter))]
        public int FighterId { get; set; }
        public int Index { get; set; }
    }

    /// <summary>
    /// A row keyed by a tournament instance id and a player id, with a ClaimedIndex.
    /// </summary>
    [Table ("UnclaimedTournamentRewards")]
    public class UnclaimedTournamentReward : AutoIncrementedTable
    {
        /// <summary>
        /// SQLite-net needs a parameterless constructor to materialise rows.
        /// </summary>
        public UnclaimedTournamentReward ()
        {}

        public UnclaimedTournamentReward (int tId, string pId)
        {
            TournamentId = tId;
            PlayerId = pId;
        }

        /// <summary>
        /// JsonRequired makes Json.NET throw during deserialisation when TournamentId or PlayerId
        /// is missing.
        /// </summary>
        [ForeignKey (typeof (TournamentInstance))]
        [JsonRequired]
        public int TournamentId { get; set; }
        [ForeignKey (typeof (ChimaeraPlayer))]
        [JsonRequired]
        public string PlayerId { get; set; }
        public int ClaimedIndex { get; set; }

        /// <summary>
        /// The instance is queried from storage on every read.
        /// </summary>
        [Ignore]
        public TournamentInstance TournamentInstance { get { return StorageService.Single<TournamentInstance> (TournamentId); }}
    }

    [Table ("LeftTournamentBreadcrumbs")]
    public class LeftTournamentBreadcrumb : AutoIncrementedTable
    {
        /// <summary>
        /// Unlike TournamentId, this field has no ForeignKey attribute.
        /// </summary>
        public int SuggestedTournamentId { get; set; }
        public int Index { get; set; }

        [ForeignKey (typeof (TournamentInstance))]
        public int TournamentId { get; set; }
        [ForeignKey (typeof (Fighter))]
        public int FighterId { get; set; }
        [ForeignKey (typeof (ChimaeraPlayer))]
        public string PlayerId { get; set; }
    }
}
