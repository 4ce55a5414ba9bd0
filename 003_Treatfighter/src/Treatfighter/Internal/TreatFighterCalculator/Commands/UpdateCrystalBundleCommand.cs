/*
 * Validates and applies a CrystalBundle update sent by a PrizeAuthor player. Validate rejects the
 * message when AuthoredId is Guid.Empty or when CHICost or Quantity is zero, and logs which field
 * is missing. ExecuteUpdate hands the message and Index to CrystalBundle.Update. ExecuteUndo
 * reverses it through UndoLog.UndoAll with the same AuthoredId and Index.
 */
using System;
using ChimaeraPlatform;
using ChimaeraPlatform.Storage;
using TreatFighterCalculator.Models;

namespace Treatfighter.Internal.TreatFighterCalculator.Commands
{
    [CommandHandler(Treatfighter.Commands.TreatfighterCommand.UpdateCrystalBundle)]
    class UpdateCrystalBundleCommand : BaseCommandHandler<CrystalBundle>
    {
        public override bool Validate()
        {
            if (!TargetPlayer.HasRole(ChimaeraPlatform.Models.PlayerRoles.PrizeAuthor))
            {
                Logger.LogWarning($"[UpdateCrystalBundle] {TargetPlayer.Name} does not have permission to do this.");
                return false;
            }

            // ExecuteUndo passes AuthoredId to UndoLog as its key, so an empty one is refused
            // here.
            if(Message.AuthoredId == Guid.Empty)
            {
                Logger.LogWarning($"[AdminCommands] Crystal bundle needs an authored id");
                return false;
            }

            // Only zero is rejected. Each check returns at once, so a bundle missing both CHICost
            // and Quantity logs only the CHICost warning.
            if(Message.CHICost == 0)
            {
                Logger.LogWarning($"[AdminCommands] Crystal bundle needs a CHI cost");
                return false;
            }

            if(Message.Quantity == 0)
            {
                Logger.LogWarning($"[AdminCommands] Crystal bundle needs a Quantity");
                return false;
            }

            return true;
        }

        public override void ExecutePending()
        {

        }

        public override void ExecuteUpdate()
        {
            CrystalBundle.Update(Message, Index);
            Logger.Log($"[AdminCommands] Updated crystal bundle {Message.AuthoredId}");
        }

        public override void ExecuteUndo()
        {
            UndoLog.UndoAll<CrystalBundle>(Message.AuthoredId, Index);
        }
    }
}
