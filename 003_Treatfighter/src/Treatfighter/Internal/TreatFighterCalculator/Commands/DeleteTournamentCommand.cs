/*
 * Admin command that deletes the TournamentBlueprint whose AuthoredId equals the Guid message and
 * restores it on undo. Validate checks the TreatfighterAdmin role and keeps the found blueprint in
 * a field. ExecuteUpdate deletes that blueprint and disbands the TournamentInstances built from it
 * that have not reached Completed. Both execute phases rely on Validate having filled the field.
 */
using System;
using System.Linq;

using ChimaeraPlatform;
using ChimaeraPlatform.Activities;
using ChimaeraPlatform.Interfaces;
using ChimaeraPlatform.Storage;
using Treatfighter.Commands;
using Treatfighter.Models;

namespace Treatfighter.Internal.TreatFighterCalculator.Commands
{
    [CommandHandler(TreatfighterCommand.DeleteTournament)]
    class DeleteTournamentCommand : BaseCommandHandler<Guid>
    {
        TournamentBlueprint blueprint;
        public override bool Validate()
        {
            if (!TargetPlayer.HasRole(ChimaeraPlatform.Models.PlayerRoles.TreatfighterAdmin))
            {
                Logger.LogWarning($"[DeleteTournament] {TargetPlayer.Name} does not have permission to do this.");
                return false;
            }
            blueprint = StorageService.Single<TournamentBlueprint>(b => b.AuthoredId == Message, false);

            if (blueprint == null)
            {
                Logger.LogWarning($"[DeleteTournament] No Tournament Blueprint found with id: {Message}");
                return false;
            }
            return true;
        }
        /// <summary>
        /// Deletes the blueprint without touching its running instances; only ExecuteUpdate
        /// disbands them.
        /// </summary>
        public override void ExecutePending()
        {
            blueprint.Delete();
        }
        public override void ExecuteUpdate()
        {
            //Delete the blueprint
            blueprint.Delete();

            // The log shows the message Guid, which is the AuthoredId, not blueprint.Id.
            Logger.Log($"[AdminCommands] Deleted tournament {Message}");

            //Disband all activities currently using tournament
            StorageService.Load<TournamentInstance>(t => t.TournamentBlueprintId == blueprint.Id && t.State < ActivityState.Completed).ForEach(r => r.Disband());

            blueprint.Delete();

            Logger.Log($"[AdminCommands] Deleted tournament {Message}");
        }
        public override void ExecuteUndo()
        {
            // Looks the blueprint up again with the last argument set to true and restores it;
            // instances disbanded by ExecuteUpdate are not touched here.
            blueprint = StorageService.Single<TournamentBlueprint>(b => b.AuthoredId == Message, true);
            blueprint.Restore();
        }
    }
}
