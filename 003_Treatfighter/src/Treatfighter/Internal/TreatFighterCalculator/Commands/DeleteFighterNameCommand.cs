/*
 * Admin command that deletes the FighterName whose AuthoredId equals the Guid message and restores
 * it on undo. Validate checks the TreatfighterAdmin role, then looks up the name and stores it in
 * a field. Both execute phases delete the stored record, so Validate must have filled that field
 * first.
 */
using System;
using ChimaeraPlatform;
using ChimaeraPlatform.Storage;
using Treatfighter.Commands;
using TreatFighterCalculator.Models;

namespace Treatfighter.Internal.TreatFighterCalculator.Commands
{
    [CommandHandler(TreatfighterCommand.DeleteFighterName)]
    class DeleteFighterNameCommand : BaseCommandHandler<Guid>
    {
        FighterName fighterName;
        public override bool Validate()
        {
            if (!TargetPlayer.HasRole(ChimaeraPlatform.Models.PlayerRoles.TreatfighterAdmin))
            {
                Logger.LogWarning($"[DeleteFighterName] {TargetPlayer.Name} does not have permission to do this.");
                return false;
            }
            fighterName = StorageService.Single<FighterName>(b => b.AuthoredId == Message, false);

            if (fighterName == null)
            {
                Logger.LogWarning($"[DeleteFighterNameCommand] No fighter name found with id: {Message}");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Calls Delete on the same record ExecuteUpdate deletes; this phase writes no log entry.
        /// </summary>
        public override void ExecutePending()
        {
            fighterName.Delete();
        }

        public override void ExecuteUpdate()
        {
            fighterName.Delete();
            // Logs the name's text rather than its Id.
            Logger.Log($"[DeleteFighterNameCommand] Deleted fighter name {fighterName.Name}");
        }
        public override void ExecuteUndo()
        {
            // Looks the name up again with the last argument set to true and restores it.
            fighterName = StorageService.Single<FighterName>(b => b.AuthoredId == Message, true);
            fighterName.Restore();
        }
    }
}
