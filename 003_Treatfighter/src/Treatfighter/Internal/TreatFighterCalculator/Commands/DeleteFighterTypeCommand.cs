/*
 * Admin command that deletes the FighterType whose AuthoredId equals the Guid message and restores
 * it on undo. Validate checks the TreatfighterAdmin role, looks up the type and keeps it in a
 * field. The pending and update phases both delete that stored type, so both rely on Validate
 * having found it.
 */
using System;
using ChimaeraPlatform;
using ChimaeraPlatform.Storage;
using Treatfighter.Commands;
using TreatFighterCalculator.Models;

namespace Treatfighter.Internal.TreatFighterCalculator.Commands
{
    [CommandHandler(TreatfighterCommand.DeleteFighterType)]
    class DeleteFighterTypeCommand : BaseCommandHandler<Guid>
    {
        FighterType fighterType;
        public override bool Validate()
        {
            if (!TargetPlayer.HasRole(ChimaeraPlatform.Models.PlayerRoles.TreatfighterAdmin))
            {
                Logger.LogWarning($"[DeleteFighterType] {TargetPlayer.Name} does not have permission to do this.");
                return false;
            }
            fighterType = StorageService.Single<FighterType>(b => b.AuthoredId == Message, false);

            if (fighterType == null)
            {
                Logger.LogWarning($"[DeleteFighterTypeCommand] No fighter type found with id: {Message}");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Deletes the same record ExecuteUpdate does, but writes no log entry.
        /// </summary>
        public override void ExecutePending()
        {
            fighterType.Delete();
        }

        public override void ExecuteUpdate()
        {
            fighterType.Delete();
            Logger.Log($"[DeleteFighterTypeCommand] Deleted fighter type {fighterType.Id}");
        }
        public override void ExecuteUndo()
        {
            // Runs a second lookup with the last argument set to true, then calls Restore on the
            // type it returns.
            fighterType = StorageService.Single<FighterType>(b => b.AuthoredId == Message, true);
            fighterType.Restore();
        }
    }
}
