/*
 * Admin command that deletes the SweetenerBlueprint whose AuthoredId equals the Guid message and
 * restores it on undo. Validate checks the TreatfighterAdmin role, looks up the sweetener and
 * keeps it in a field. The pending and update phases both delete and log the stored sweetener, so
 * each relies on Validate having found it.
 */
using System;
using System.Linq;
using ChimaeraPlatform;
using ChimaeraPlatform.Storage;
using Treatfighter.Commands;
using TreatFighterCalculator.Models;

namespace Treatfighter.Internal.TreatFighterCalculator.Commands
{
    [CommandHandler(TreatfighterCommand.DeleteSweetener)]
    class DeleteSweetenerCommand : BaseCommandHandler<Guid>
    {
        SweetenerBlueprint sweetener;
        public override bool Validate()
        {
            if (!TargetPlayer.HasRole(ChimaeraPlatform.Models.PlayerRoles.TreatfighterAdmin))
            {
                Logger.LogWarning($"[DeleteSweetener] {TargetPlayer.Name} does not have permission to do this.");
                return false;
            }
            sweetener = StorageService.Single<SweetenerBlueprint>(b => b.AuthoredId == Message, false);

            if (sweetener == null)
            {
                Logger.LogWarning($"[DeleteSweetener] No sweetener found with id: {Message}");
                return false;
            }
            return true;
        }
        /// <summary>
        /// Same steps and log message as ExecuteUpdate, so a command that runs both phases logs the
        /// deletion twice.
        /// </summary>
        public override void ExecutePending()
        {
            sweetener.Delete();
            Logger.Log($"[DeleteSweetener] Deleted sweetener {sweetener.Id}");
        }
        public override void ExecuteUpdate()
        {
            sweetener.Delete();
            Logger.Log($"[DeleteSweetener] Deleted sweetener {sweetener.Id}");
        }
        public override void ExecuteUndo()
        {
            // Finds the sweetener again with the last argument set to true and restores it.
            sweetener = StorageService.Single<SweetenerBlueprint>(b => b.AuthoredId == Message, true);
            sweetener.Restore();
        }
    }
}
