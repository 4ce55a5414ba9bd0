/*
 * Admin command that deletes the GoodyBundle whose AuthoredId equals the Guid message and restores
 * it on undo. Validate rejects players without the TreatfighterAdmin role and unknown ids, and
 * keeps the found bundle in a field. ExecuteUpdate deletes that field's bundle, so the field must
 * be filled by Validate first.
 */
using System;
using System.Linq;
using ChimaeraPlatform;
using ChimaeraPlatform.Storage;
using Treatfighter.Commands;
using TreatFighterCalculator.Models;

namespace Treatfighter.Internal.TreatFighterCalculator.Commands
{
    [CommandHandler(TreatfighterCommand.DeleteGoodyBundle)]
    class DeleteGoodyBundleCommand : BaseCommandHandler<Guid>
    {
        GoodyBundle bundle;
        public override bool Validate()
        {
            if (!TargetPlayer.HasRole(ChimaeraPlatform.Models.PlayerRoles.TreatfighterAdmin))
            {
                Logger.LogWarning($"[DeleteGoodyBundle] {TargetPlayer.Name} does not have permission to do this.");
                return false;
            }
            bundle = StorageService.Single<GoodyBundle>(b => b.AuthoredId == Message, false);

            if(bundle == null)
            {
                Logger.LogWarning($"[DeleteGoodyBundle] No goody bundle found with id: {Message}");
                return false;
            }
            return true;
        }
        /// <summary>
        /// Left empty; only ExecuteUpdate deletes the bundle.
        /// </summary>
        public override void ExecutePending()
        { 
            
        }
        public override void ExecuteUpdate()
        {
            
            bundle.Delete();
            Logger.Log($"[DeleteGoodyBundle] Deleted goody bundle {bundle.Id}");

        }
        public override void ExecuteUndo()
        {
            // Looks the bundle up again with the last argument set to true and restores it.
            bundle = StorageService.Single<GoodyBundle>(b => b.AuthoredId == Message, true);
            bundle.Restore();
        }
    }
}
