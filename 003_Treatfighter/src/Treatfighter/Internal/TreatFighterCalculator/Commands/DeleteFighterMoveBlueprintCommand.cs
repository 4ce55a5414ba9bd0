/*
 * Admin command that deletes the FighterMoveBlueprint whose AuthoredId equals the Guid message and
 * restores it on undo. Validate requires the TreatfighterAdmin role and an existing blueprint, and
 * stores the blueprint in the move field. ExecuteUpdate deletes and logs that stored blueprint, so
 * it depends on Validate having filled the field.
 */
using System;
using System.Linq;
using ChimaeraPlatform;
using ChimaeraPlatform.Storage;
using Treatfighter.Commands;
using TreatFighterCalculator.Models;

namespace Treatfighter.Internal.TreatFighterCalculator.Commands
{
    [CommandHandler(TreatfighterCommand.DeleteFighterMoveBlueprint)]
    class DeleteFighterMoveBlueprintCommand : BaseCommandHandler<Guid>
    {
        FighterMoveBlueprint move;
        public override bool Validate()
        {
            if (!TargetPlayer.HasRole(ChimaeraPlatform.Models.PlayerRoles.TreatfighterAdmin))
            {
                Logger.LogWarning($"[DeleteFighterMoveBlueprint] {TargetPlayer.Name} does not have permission to do this.");
                return false;
            }
            move = StorageService.Single<FighterMoveBlueprint>(b => b.AuthoredId == Message, false);

            if (move == null)
            {
                Logger.LogWarning($"[DeleteFighterMoveBlueprint] No fighter move blueprint found with id: {Message}");
                return false;
            }
            return true;
        }
        /// <summary>
        /// Empty, so the blueprint is deleted only during ExecuteUpdate.
        /// </summary>
        public override void ExecutePending()
        { 
            
        }
        public override void ExecuteUpdate()
        {
            
            move.Delete();
            Logger.Log($"[DeleteFighterMoveBlueprint] Deleted fighter move blueprint {move.Id}");

        }
        public override void ExecuteUndo()
        {
            // Finds the blueprint again with the last argument set to true instead of false, then
            // restores it.
            move = StorageService.Single<FighterMoveBlueprint>(b => b.AuthoredId == Message, true);
            move.Restore();
        }
    }
}
