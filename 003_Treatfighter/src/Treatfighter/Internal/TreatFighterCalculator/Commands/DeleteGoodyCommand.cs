/*
 * Admin command that deletes the Goody whose AuthoredId equals the Guid message and restores it on
 * undo. Validate checks the TreatfighterAdmin role and the lookup, and keeps the goody in a field.
 * Both execute phases delete the stored goody, so they need Validate to have found it.
 */
using System;
using System.Linq;
using ChimaeraPlatform;
using ChimaeraPlatform.Storage;
using Treatfighter.Commands;
using TreatFighterCalculator.Models;

namespace Treatfighter.Internal.TreatFighterCalculator.Commands
{
    [CommandHandler(TreatfighterCommand.DeleteGoody)]
    class DeleteGoodyCommand : BaseCommandHandler<Guid>
    {
        Goody goody;
        public override bool Validate()
        {
            if (!TargetPlayer.HasRole(ChimaeraPlatform.Models.PlayerRoles.TreatfighterAdmin))
            {
                Logger.LogWarning($"[DeleteGoody] {TargetPlayer.Name} does not have permission to do this.");
                return false;
            }
            goody = StorageService.Single<Goody>(g => g.AuthoredId == Message, false);

            if (goody == null)
            {
                Logger.LogWarning($"[DeleteGoody] No goody found with id: {Message}");
                return false;
            }
            return true;
        }
        /// <summary>
        /// Deletes the stored goody here too, without logging.
        /// </summary>
        public override void ExecutePending()
        { 
            goody.Delete();
        }
        public override void ExecuteUpdate()
        {
            
            goody.Delete();
            Logger.Log($"[DeleteGoody] Deleted goody {goody.Id}");

        }
        public override void ExecuteUndo()
        {
            // Runs a fresh lookup with the last argument set to true, then restores the result.
            goody = StorageService.Single<Goody>(g => g.AuthoredId == Message, true);
            goody.Restore();
        }
    }
}
