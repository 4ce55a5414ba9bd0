/*
 * Admin command that deletes the CrystalBundle whose AuthoredId equals the Guid message and
 * restores it on undo. Validate checks the TreatfighterAdmin role and the lookup and keeps the
 * bundle in a field. ExecuteUpdate deletes that field's bundle, so the field is null unless
 * Validate found a bundle first.
 */
using System;
using System.Linq;
using ChimaeraPlatform;
using ChimaeraPlatform.Storage;
using Treatfighter.Commands;
using TreatFighterCalculator.Models;

namespace Treatfighter.Internal.TreatFighterCalculator.Commands
{
    [CommandHandler(TreatfighterCommand.DeleteCrystalBundle)]
    class DeleteCrystalBundleCommand : BaseCommandHandler<Guid>
    {
        CrystalBundle bundle;
        public override bool Validate()
        {
            if (!TargetPlayer.HasRole(ChimaeraPlatform.Models.PlayerRoles.TreatfighterAdmin))
            {
                Logger.LogWarning($"[DeleteCrystalBundle] {TargetPlayer.Name} does not have permission to do this.");
                return false;
            }
            bundle = StorageService.Single<CrystalBundle>(b => b.AuthoredId == Message, false);

            if (bundle == null)
            {
                Logger.LogWarning($"[DeleteGoody] No bundle found with id: {Message}");
                return false;
            }
            return true;
        }
        /// <summary>
        /// Empty; only ExecuteUpdate deletes the bundle.
        /// </summary>
        public override void ExecutePending()
        { 
            
        }
        public override void ExecuteUpdate()
        {
            
            bundle.Delete();
            Logger.Log($"[DeleteGoody] Deleted crystal bundle {bundle.Id}");

        }
        public override void ExecuteUndo()
        {
            // Runs a fresh lookup with the last argument set to true, then calls Restore on that
            // result.
            bundle = StorageService.Single<CrystalBundle>(b => b.AuthoredId == Message, true);
            bundle.Restore();
        }
    }
}
