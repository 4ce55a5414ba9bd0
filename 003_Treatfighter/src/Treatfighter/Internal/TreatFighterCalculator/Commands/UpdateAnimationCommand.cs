/*
 * Admin-only handler for UpdateAnimation messages carrying an Animation. Validate accepts only
 * players with the Admin role. ExecuteUpdate applies the message through Animation.Update at the
 * command Index, and ExecuteUndo reverts it through UndoLog using the message's AuthoredId and
 * that same Index. ExecutePending does nothing.
 */
using System;
using ChimaeraPlatform;
using ChimaeraPlatform.Models;
using ChimaeraPlatform.Storage;
using Treatfighter.Commands;
using TreatFighterCalculator.Models;
using Treatfighter.Models;

namespace Treatfighter.Internal.TreatFighterCalculator.Commands
{
    [CommandHandler(TreatfighterCommand.UpdateAnimation)]
    class UpdateAnimationCommand : BaseCommandHandler<Animation>
    {
        public override bool Validate()
        {
            if (!TargetPlayer.HasRole(PlayerRoles.Admin))
            {
                Logger.LogWarning("[UpdateAnimation] " + TargetPlayer.Name + " does not have permission to do this.");
                return false;
            }

            return true;
        }

        public override void ExecutePending()
        {
            
        }

        public override void ExecuteUpdate()
        {
            Animation.Update(Message, Index);

            Logger.Log("[AdminCommands] Updated recipe " + Message.Id);
        }

        public override void ExecuteUndo()
        {
            // This uses the same Index that ExecuteUpdate passed, so the undo pairs with that
            // update.
            UndoLog.UndoAll<Animation>(Message.AuthoredId, Index);
        }
    }
}
