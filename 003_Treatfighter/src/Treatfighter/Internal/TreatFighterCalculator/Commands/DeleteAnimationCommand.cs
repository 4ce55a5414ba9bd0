/*
 * Admin command that deletes the Animation whose AuthoredId equals the Guid message and restores
 * it on undo. Validate rejects players without the TreatfighterAdmin role and ids with no match.
 * It keeps the record it found in a field, and ExecuteUpdate deletes that record, so Validate must
 * succeed before ExecuteUpdate runs.
 */
using System;
using ChimaeraPlatform;
using ChimaeraPlatform.Storage;
using Treatfighter.Commands;
using Treatfighter.Models;

namespace Treatfighter.Internal.TreatFighterCalculator.Commands
{
    [CommandHandler(TreatfighterCommand.DeleteAnimation)]
    class DeleteAnimationCommand : BaseCommandHandler<Guid>
    {
        Animation animation;
        public override bool Validate()
        {
            if (!TargetPlayer.HasRole(ChimaeraPlatform.Models.PlayerRoles.TreatfighterAdmin))
            {
                Logger.LogWarning($"[DeleteAnimation] {TargetPlayer.Name} does not have permission to do this.");
                return false;
            }
            animation = StorageService.Single<Animation>(a => a.AuthoredId == Message, false);

            if (animation == null)
            {
                Logger.LogWarning($"[DeleteAnimation] No Animation found for id: {Message}");
                return false;
            }
            return true;
        }
        /// <summary>
        /// Left empty, so the deletion happens only in ExecuteUpdate.
        /// </summary>
        public override void ExecutePending()
        { 
            
        }
        public override void ExecuteUpdate()
        {
            animation.Delete();

            Logger.Log($"[AdminCommands] Deleted animation {animation.Id}");

        }
        public override void ExecuteUndo()
        {
            // Looks the record up again with the last argument set to true, unlike Validate, and
            // restores the result into the same field.
            animation = StorageService.Single<Animation>(a => a.AuthoredId == Message, true);
            animation.Restore();
        }
    }
}
