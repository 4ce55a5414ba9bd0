/*
 * Handles a player's request to enter a team of fighters into a tournament of a given blueprint.
 * Validate loads the blueprint, resolves a target instance, loads the fighters, and rejects the
 * request with a command error and a warning on the first rule that fails. It leaves blueprint,
 * tournament and fighters in fields. ExecutePending and ExecuteUpdate read those fields, so they
 * rely on Validate having run first. Both pick or create an open instance, mark the fighters as
 * entered, write one breadcrumb per fighter and charge the join cost, and ExecuteUpdate also
 * starts the tournament once it is ready. ExecuteUndo reloads everything from the breadcrumbs and
 * reverses an entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ChimaeraPlatform;
using ChimaeraPlatform.Interfaces;
using ChimaeraPlatform.Models;
using ChimaeraPlatform.Storage;
using Newtonsoft.Json;
using Treatfighter.Commands;
using Treatfighter.Models;

namespace Treatfighter.Internal
{
    [CommandHandler(TreatfighterCommand.EnterTournament)]
    internal class EnterTournament : BaseCommandHandler<TournamentData>
    {
        /// <summary>
        /// Set by Validate and reloaded by ExecuteUndo; the Execute methods use its Id when they
        /// have to create a new instance.
        /// </summary>
        private TournamentBlueprint blueprint;
        /// <summary>
        /// Instance chosen by Validate; it may still be null, full or past joining after Validate
        /// succeeds, and the Execute methods then find or create a usable one.
        /// </summary>
        private TournamentInstance tournament;
        /// <summary>
        /// Fighters loaded by Validate, already limited to the requested ids that fall within the
        /// blueprint's sweetness range.
        /// </summary>
        private List<Fighter> fighters;

        public override bool Validate()
        {
            string source = "Enter Tournament";
            string msg = "";
            
            blueprint = StorageService.Single<TournamentBlueprint>(Message.BlueprintId);
            if (blueprint == null)
            {
                msg = $"Blueprint id {Message.BlueprintId} does not exist.";
                SendCommandError(source, msg);
                Logger.LogWarning($"[{source}] {msg}");
                return false;
            }

            // The requested instance is kept only if it exists, is persistent and belongs to the
            // requested blueprint. Otherwise, for a non-zero InstanceId, another instance of this
            // blueprint that has not started running is looked up. With InstanceId 0 that fallback
            // is skipped.
            tournament = StorageService.Single<TournamentInstance>(Message.InstanceId);
            if (tournament == null || !StorageService.IsPersistent(tournament) || tournament.TournamentBlueprintId != Message.BlueprintId)
            {
                if (Message.InstanceId != 0)
                {
                    tournament = StorageService.Single<TournamentInstance>(
                        t => t.TournamentBlueprintId == Message.BlueprintId && t.State < ActivityState.Running);
                    if (tournament != null)
                    {
                        // The match is re-read by its Id and its blueprint is checked again; if it
                        // differs, the query is repeated.
                        tournament = StorageService.Single<TournamentInstance>(tournament.Id);
                        if (tournament.TournamentBlueprintId != Message.BlueprintId)
                        {
                            tournament = StorageService.Single<TournamentInstance>(
                                t => t.TournamentBlueprintId == Message.BlueprintId && t.State < ActivityState.Running);    
                        }
                    }
                }
            }

            if (tournament != null)
            {
                // An instance that is full or already past OpenForJoining is swapped for another
                // of this blueprint that is not yet running. The replacement may be null or full
                // itself, and the Execute methods check both again.
                if (tournament.OpenSlots == 0 || tournament.State > ActivityState.OpenForJoining)
                {
                    tournament = StorageService.Single<TournamentInstance>(
                        t => t.TournamentBlueprintId == Message.BlueprintId && t.State < ActivityState.Running);
                    if (tournament != null)
                    {
                        tournament = StorageService.Single<TournamentInstance>(tournament.Id);
                        if (tournament.TournamentBlueprintId != Message.BlueprintId)
                        {
                            tournament = StorageService.Single<TournamentInstance>(
                                t => t.TournamentBlueprintId == Message.BlueprintId && t.State < ActivityState.Running);    
                        }
                    }
                }
            }

            // After the fallbacks, any instance still held must belong to the requested blueprint.
            if (tournament != null && tournament.TournamentBlueprintId != Message.BlueprintId)
            {
                msg = $"Unable to join the tournament. Blueprint mismatch. {tournament.TournamentBlueprintId} {Message.BlueprintId}";
                SendCommandError(source, msg);
                Logger.LogWarning($"[{source}] {msg}");
                return false;
            }

            // Only requested ids whose Sweetness lies within MinSweetness..MaxSweetness are
            // loaded, so a fighter that is out of range or missing is dropped here and fails the
            // team-size count below instead of the sweetness checks. For example, with TeamSize 3
            // and three ids sent, one above MaxSweetness, two load and the error reads "Sent: 2,
            // Required: 3". A duplicated id loads only once.
            fighters = StorageService
                .Load<Fighter>(f => f.Sweetness >= blueprint.MinSweetness && f.Sweetness <= blueprint.MaxSweetness && Message.FighterIds.Contains(f.Id))
                .ToList();
            // Ownership is checked only over the fighters that actually loaded.
            if (fighters.Any(f => !TargetPlayer.Owns(f)))
            {
                msg = "Player doesn't own all the fighters.";
                SendCommandError(source, msg);
                Logger.LogWarning($"[{source}] {msg}");
                return false;
            }

            if (fighters.Count != blueprint.TeamSize)
            {
                msg = $"Incorrect number of fighters sent to join tournament. Sent: {fighters.Count}, Required: {blueprint.TeamSize}";
                SendCommandError(source, msg);
                Logger.LogWarning($"[{source}] {msg}");
                return false;
            }

            if (fighters.Any(f => f.Sweetness < blueprint.MinSweetness))
            {
                msg = "Trying to join tournament but fighter(s) don't meet sweetness requirements.";
                SendCommandError(source, msg);
                Logger.LogWarning($"[{source}] {msg}");
                return false;
            }
            
            if (fighters.Any(f => f.Sweetness > blueprint.MaxSweetness))
            {
                msg = "Trying to join tournament but fighter(s) don't meet sweetness requirements.";
                SendCommandError(source, msg);
                Logger.LogWarning($"[{source}] {msg}");
                return false;
            }

            // Entry to the blueprint with this authored id is refused once the player's inventory
            // FTUEState has moved past JoinFirstTournament.
            if (blueprint.AuthoredId == new Guid("cbd2e78a-37ce-b864-793d-8dd27788a774") &&
                TargetPlayer.GetInventory().FTUEState > FTUEState.JoinFirstTournament)
            {
                msg = "Can't join FTUE tournament again!";
                SendCommandError(source, msg);
                Logger.LogWarning($"[{source}] {msg}");
                return false;
            }

            // The status and activity id of each unavailable fighter are logged before the error
            // is sent.
            if (fighters.Any(f => f.Status != FighterStatus.Available))
            {
                msg = $"Trying to join tournament {tournament} but fighter(s) aren't available.";
                Logger.LogWarning($"[{source}] {msg}");
                foreach (var f in fighters)
                    if (f.Status != FighterStatus.Available)
                        Logger.LogWarning($"Status of {f.Id} is {f.Status} {f.Activity?.Id}");
                SendCommandError(source, msg);
                return false;
            }

            // The balance is checked against the blueprint's JoinCost, while the Execute methods
            // charge the instance's JoinCost.
            if (TargetPlayer.CheckBalance(blueprint.JoinCost) == false)
            {
                msg = $"Player ({TargetPlayer.Name}) doesn't have enough Crystals.";
                SendCommandError(source, msg);
                Logger.LogWarning($"[{source}] {msg}");
                return false;
            }

            if (tournament != null)
            {
                // Rejects the request if any of these fighters is already listed in the chosen
                // instance. With no instance chosen yet, the Execute methods skip any instance
                // that holds them.
                if (tournament.Fighters.Any(fighters.Contains))
                {
                    msg = "Some fighters are already joined to the tournament; not joining.";
                    SendCommandError(source, msg);
                    Logger.LogWarning($"[{source}] {msg}");
                    return false;
                }
            }
            
            return true;
        }

        public override void ExecutePending()
        {
            
            // The instance from Validate is kept only if it exists, has an open slot and is at
            // most OpenForJoining. Otherwise the first instance of this blueprint that is not yet
            // running, has OpenSlots > 0 and holds none of these fighters is taken. If none
            // qualifies, a new open instance is inserted. For example, if Validate left null and
            // every candidate is full, a new instance is created.
            if (!(tournament != null && tournament.OpenSlots != 0) || tournament.State > ActivityState.OpenForJoining)
            {
                var ts = StorageService.Load<TournamentInstance>(
                    t => t.TournamentBlueprintId == Message.BlueprintId &&
                         t.State < ActivityState.Running).ToList();
                tournament = ts.FirstOrDefault(t => t.OpenSlots > 0 && !t.Fighters.Any(fighters.Contains));
                if (tournament == null)
                {
                    tournament = new TournamentInstance
                    {
                        TournamentBlueprintId = blueprint.Id,
                        State = ActivityState.OpenForJoining
                    };
                    // The new instance is inserted before the assignment below, because the
                    // assignment writes instance.Id onto each fighter and breadcrumb.
                    tournament.Insert();
                    Logger.Log($"[EnterTournament] Created new Tournament Instance: {tournament.Name}({tournament.Id})");
                }
                else
                    Logger.Log($"[EnterTournament] Joining existing Tournament Instance {tournament.Id}");
            }
            else
                Logger.Log($"[EnterTournament] Joining existing Tournament Instance {tournament.Id}");

            AssignFightersToTournament(fighters, tournament);

            // Only a positive JoinCost on the instance is charged.
            if (tournament.JoinCost > 0)
                TargetPlayer.SpendCrystals(tournament.JoinCost);
        }

        /// <summary>
        /// Runs the same selection, assignment and charge as ExecutePending, and then starts the
        /// tournament if the entry filled it.
        /// </summary>
        public override void ExecuteUpdate()
        {
            if (!(tournament != null && tournament.OpenSlots != 0) || tournament.State > ActivityState.OpenForJoining)
            {
                var ts = StorageService.Load<TournamentInstance>(
                    t => t.TournamentBlueprintId == Message.BlueprintId &&
                         t.State < ActivityState.Running).ToList();
                tournament = ts.FirstOrDefault(t => t.OpenSlots > 0 && !t.Fighters.Any(fighters.Contains));
                if (tournament == null)
                {
                    tournament = new TournamentInstance
                    {
                        TournamentBlueprintId = blueprint.Id,
                        State = ActivityState.OpenForJoining
                    };
                    tournament.Insert();
                    Logger.Log($"[EnterTournament] Created new Tournament Instance: {tournament.Name}({tournament.Id})");
                }
                else
                    Logger.Log($"[EnterTournament] Joining existing Tournament Instance {tournament.Id}");
            }
            else
                Logger.Log($"[EnterTournament] Joining existing Tournament Instance {tournament.Id}");

            AssignFightersToTournament(fighters, tournament);

            if (tournament.JoinCost > 0)
                TargetPlayer.SpendCrystals(tournament.JoinCost);

            // When the instance reports it is ready, it switches to Running with StartBlock set to
            // the current block height and is saved. ExecuteUndo resets both if an entry is taken
            // back.
            if (tournament.GetIsReadyToStart())
            {
                Logger.Log($"[EnterTournament] Tournament {tournament} filled; began running ({Chimaera.CurrentBlockHeight}). Fighter Count: {tournament.Fighters.Count()} Team Count: {tournament.TeamCount}");
                tournament.State = ActivityState.Running;
                tournament.StartBlock = Chimaera.CurrentBlockHeight;
                tournament.Save();    
            }
            
            Logger.Log($"[EnterTournament] Finished processing Tournament entry.");
        }

        /// <summary>
        /// Reverses an entry from its breadcrumbs instead of relying on the fields set by Validate.
        /// Each failed check logs a warning and returns before anything is changed.
        /// </summary>
        public override void ExecuteUndo()
        {
            blueprint = StorageService.Single<TournamentBlueprint>(Message.BlueprintId);
            if (blueprint == null)
            {
                Logger.LogWarning($"[EnterTournament] Undo failed. Blueprint {Message.BlueprintId} not found.");
                return;
            }

            // Only breadcrumbs for the message's fighter ids that carry this handler's Index and a
            // DeletedHeight equal to the current block height are found, which matches what
            // AssignFightersToTournament writes at that same height.
            var crumbs = StorageService.Load<TournamentEntryBreadcrumb>(t =>
                Message.FighterIds.Contains(t.FighterId) && t.Index == Index && t.DeletedHeight == Chimaera.CurrentBlockHeight, true).ToList();
            if (crumbs.Count == 0)
            {
                Logger.LogWarning($"[EnterTournament] Undo failed. No crumbs found. {Message.BlueprintId}");
                return;
            }

            // All breadcrumbs must agree on Index and TournamentId. The instance to undo is then
            // taken from the breadcrumbs, not from the message.
            if (!crumbs.All(c => c.Index == crumbs[0].Index && c.TournamentId == crumbs[0].TournamentId))
            {
                Logger.LogWarning($"[EnterTournament] Undo failed. Crumbs invalid.");
                return;
            }

            var tournamentId = crumbs[0].TournamentId;
            var fids = crumbs.Select(c => c.FighterId).ToList();
            
            fighters = StorageService
                .Load<Fighter>(f => fids.Contains(f.Id))
                .ToList();
            if (fighters.Any(f => !TargetPlayer.Owns(f)))
            {
                Logger.LogWarning($"[EnterTournament] Undo failed. Fighter(s) not owned by player.");
                return;
            }

            // The fighters must match the blueprint's team size, all be in Tournament status, and
            // all point at the breadcrumbs' instance.
            if (fighters.Count != blueprint.TeamSize)
            {
                Logger.LogWarning($"[EnterTournament] Undo failed. Incorrect number of fighters.");
                return;
            }

            if (fighters.Any(f => f.Status != FighterStatus.Tournament))
            {
                Logger.LogWarning($"[EnterTournament] Undo failed. Fighter not joined to tournament.");
                return;
            }

            if (fighters.Count() == 0)
            {
                Logger.LogWarning($"[EnterTournament] Undo failed. No fighters found!");
                return;
            }

            if (!fighters.All(f => f.TournamentInstanceId == tournamentId))
            {
                Logger.LogWarning($"[EnterTournament] Undo failed. Fighters weren't in this tournament.");
                return;
            }

            // Loaded through the first fighter's TournamentInstanceId, which the check above has
            // tied to tournamentId.
            tournament = StorageService.Single<TournamentInstance>(fighters[0].TournamentInstanceId);
            if (tournament == null)
            {
                Logger.LogWarning($"[EnterTournament] Can't undo-- no tournament {fighters[0].TournamentInstanceId} {Message.InstanceId}");
                return;
            }

            if (fighters.Count() != tournament.TeamSize)
            {
                Logger.LogWarning($"[EnterTournament] Undo failed. Not enough fighters were entered. {fighters.Count()} {tournament.Id} {tournament.TeamSize}");
                return;
            }

            // Refunds the instance's JoinCost when it is positive, mirroring the charge made on
            // entry.
            if (tournament.JoinCost > 0)
                TargetPlayer.AwardCrystals(tournament.JoinCost);

            // The fighters are detached and saved before the instance's fighter count is read
            // below.
            fighters.Do(f =>
            {
                f.TournamentInstanceId = 0;
                f.Status = FighterStatus.Available;
            }).SaveAll();
            // An instance left with no fighters is destroyed; a running one goes back to open
            // with StartBlock 0 so that it can fill again.
            if (tournament.Fighters.Count() == 0)
            {
                tournament.Destroy();
            }
            else if (tournament.State == ActivityState.Running)
            {
                tournament.State = ActivityState.OpenForJoining;
                tournament.StartBlock = 0;
                tournament.Save();
            }

            // The breadcrumbs are destroyed last, so a repeated undo at the same height finds none
            // and stops.
            crumbs.DestroyAll();
            
            Logger.Log($"[EnterTournament] Undid tournament entrance for {TargetPlayer.Name} to {tournament.Id} / {Message.BlueprintId}");
        }

        /// <summary>
        /// Stamps each fighter with the instance Id and Tournament status and saves them. It then
        /// inserts one breadcrumb per fighter holding the instance Id, the fighter Id, this
        /// handler's Index and the current block height as DeletedHeight, which are the exact
        /// values ExecuteUndo searches by.
        /// </summary>
        private void AssignFightersToTournament(
            IEnumerable<Fighter> fighters,
            TournamentInstance instance)
        {
            fighters.Do(f =>
            {
                f.TournamentInstanceId = instance.Id;
                f.Status = FighterStatus.Tournament;
            }).SaveAll();

            fighters
                .Select(f =>
                    new TournamentEntryBreadcrumb {TournamentId = instance.Id, FighterId = f.Id, Index = Index, DeletedHeight = Chimaera.CurrentBlockHeight})
                .InsertAll();
        }
    }
}
