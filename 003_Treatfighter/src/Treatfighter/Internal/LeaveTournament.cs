/*
 * Removes a player's fighters from a tournament that is still open for registration. Validate
 * loads the tournament named by the message id and requires it to be persistent, open, joined by
 * the player and not the tutorial tournament; it then collects the player's fighters in it and
 * fails when there are none. The update path, also used for pending execution, frees each fighter,
 * inserts a breadcrumb per fighter and deletes the tournament once no fighters remain. Undo finds
 * the breadcrumbs written by the same command in the current block, restores the tournament if
 * needed, puts the fighters back and destroys the breadcrumbs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ChimaeraPlatform;
using ChimaeraPlatform.Models;
using ChimaeraPlatform.Storage;
using ChimaeraPlatform.Interfaces;
using TreatFighterCalculator.Models;
using Treatfighter.Internal;
using Treatfighter.Models;
using Treatfighter.Commands;

namespace Treatfighter.Internal
{
    [CommandHandler(TreatfighterCommand.LeaveTournament)]
    internal class LeaveTournament : BaseCommandHandler<int>
    {
        /// <summary>
        /// Both fields are filled by Validate for the execute methods; ExecuteUndo refills them
        /// from breadcrumbs.
        /// </summary>
        TournamentInstance tournament;
        List<Fighter> fighters;

        public override Boolean Validate()
        {
            this.tournament = StorageService.Single<TournamentInstance>(this.Message, forcePersistent: true);
            if (this.tournament is null)
            {
                // Try to get missing tournament
                var suggestedIds = StorageService.Load<Fighter>(f => f.InventoryId == this.TargetPlayer.Id && f.TournamentInstanceId > 0)
                                                    .Select(f => f.TournamentInstanceId).Distinct();
                suggestedIds = suggestedIds.Where(tid => StorageService.Single<TournamentInstance>(tid, forcePersistent: true)?.OpenSlots > 0);
                if (suggestedIds.Count() == 1)
                {

                    this.tournament = StorageService.Single<TournamentInstance>(suggestedIds.ToList()[0], forcePersistent: true);
                }
            }

            var commandName = "Leave Tournament";
            var errorMessage = "";



            // The message is the tournament id, loaded with forcePersistent set; a missing
            // tournament fails with a command error.
            this.tournament = StorageService.Single<TournamentInstance>(this.Message, forcePersistent: true);
            if (this.tournament is null)
            {
                errorMessage = $"Tournament id {this.Message} does not exist.";
                this.SendCommandError(commandName, errorMessage);
                Logger.LogWarning($"[{commandName}] {errorMessage}");
                return false;
            }

            // A tournament not yet persistent is refused with only a logged warning and no command
            // error to the player.
            if (!StorageService.IsPersistent(this.tournament))
            {
                Logger.LogWarning($"[LeaveTournament] Tournament {this.Message} is still pending.");
                return false;
            }

            // Any state other than OpenForRegistration fails, so fighters cannot leave once the
            // tournament has moved on.
            if (this.tournament.State != ActivityState.OpenForRegistration)
            {
                errorMessage = $"Tournament id {this.Message} is not pending.";
                this.SendCommandError(commandName, errorMessage);
                Logger.LogWarning($"[{commandName}] {errorMessage}");
                return false;
            }

            if (!this.tournament.GetIsParticipating(this.TargetPlayer))
            {
                errorMessage = $"Player {this.TargetPlayer.Name} is not participating in Tournament {this.Message}.";
                this.SendCommandError(commandName, errorMessage);
                Logger.LogWarning($"[{commandName}] {errorMessage}");
                return false;
            }

            // Tournaments whose blueprint carries this authored id are refused with the tutorial
            // message.
            if (this.tournament.Blueprint.AuthoredId == new Guid("cbd2e78a-37ce-b864-793d-8dd27788a774"))
            {
                errorMessage = "Leaving the tutorial tournament is not allowed.";
                this.SendCommandError(commandName, errorMessage);
                Logger.LogWarning($"[{commandName}] {errorMessage}");
                return false;
            }

            // Returns false without sending an error when the player has no fighters in the
            // tournament.
            this.fighters = StorageService.Load<Fighter>(f => f.InventoryId == this.TargetPlayer.Id && f.TournamentInstanceId == this.tournament.Id).ToList();
            return this.fighters.Count > 0;
        }

        public override void ExecutePending()
        {
            this.ExecuteUpdate();
        }
        public override void ExecuteUpdate()
        {
            // Log & Update status of fighters
            this.fighters.Do(f =>
            {
                // Each fighter becomes Available with no tournament, and its breadcrumb stores the
                // tournament, player, message id, command index and block height that ExecuteUndo
                // filters on.
                f.Status = FighterStatus.Available;
                f.TournamentInstanceId = 0;
                (new LeftTournamentBreadcrumb()
                {

                    TournamentId = this.tournament.Id,
                    FighterId = f.Id,
                    PlayerId = f.InventoryId,
                    SuggestedTournamentId = this.Message,
                    Index = this.Index,
                    DeletedHeight = Chimaera.CurrentBlockHeight

                }).Insert();
            }).SaveAll();


            // The tournament is deleted only when it reports no fighters after this player's
            // fighters were taken out.
            if (!this.tournament.Fighters.Any())
            {
                Logger.Log($"[LeaveTournament] Disbanded tournament {this.tournament.Id} due to {this.TargetPlayer.Name} leaving.");
                this.tournament.Delete();
            }

            Logger.Log($"[LeaveTournament] Player {this.TargetPlayer.Name} left tournament {this.tournament.Id}.");
        }
        public override void ExecuteUndo()
        {
            // Get Tournament
            var crumbs = StorageService.Load<LeftTournamentBreadcrumb>(c => c.SuggestedTournamentId == this.Message &&
                                                                            c.PlayerId == this.TargetPlayer.Id &&
                                                                            c.DeletedHeight == Chimaera.CurrentBlockHeight &&
                                                                            c.Index == this.Index, includeDeleted: true).ToList();
            // With no matching breadcrumbs there is nothing to reverse, so undo stops here.
            if (crumbs.Count() == 0)
            {
                Logger.LogWarning($"[LeaveTournament] Undo failed. Tournament {this.Message} not found.");
                return;
            }
            // The first breadcrumb's tournament id is the reference; for example, crumbs naming
            // tournaments 7 and 9 make undo refuse.
            int tid = crumbs[0].TournamentId;

            if (!crumbs.All(c => c.TournamentId == tid))
            {
                Logger.LogWarning($"[LeaveTournament] Undo failed. Crumbs don't match {tid}.");
                return;
            }

            // includeDeleted finds a tournament that ExecuteUpdate disbanded, and only a deleted
            // one is restored.
            this.tournament = StorageService.Single<TournamentInstance>(tid, includeDeleted: true);
            if (this.tournament.IsDeleted) this.tournament.Restore();

            // Get Fighter
            var crumbIds = crumbs.Select(c => c.FighterId).ToList();
            // Fighters are loaded by the ids saved in the breadcrumbs, which are then destroyed so
            // the same undo cannot match them again.
            this.fighters = StorageService.Load<Fighter>(f => crumbIds.Contains(f.Id)).ToList(); ;
            crumbs.DestroyAll();

            foreach (var f in fighters)
            {
                // Each fighter returns to Tournament status and is linked again to the
                // tournament's id.
                f.Status = FighterStatus.Tournament;
                f.TournamentInstanceId = this.tournament.Id;
                f.Save();
            }

            Logger.Log($"[LeaveTournament] Undid {this.tournament.Id} for {this.TargetPlayer.Name} {this.fighters.Count}");
        }
    }
}
