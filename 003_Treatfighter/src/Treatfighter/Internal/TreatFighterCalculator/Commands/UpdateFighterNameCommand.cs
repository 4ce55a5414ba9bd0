/*
 * Applies a FighterName update from a PrizeAuthor player. Validate checks only the role and that
 * AuthoredId is not Guid.Empty. ExecuteUpdate passes the message and Index to FighterName.Update,
 * and ExecuteUndo reverses it with UndoLog.UndoAll using the same AuthoredId and Index.
 */
using System;
using ChimaeraPlatform;
using ChimaeraPlatform.Storage;
using TreatFighterCalculator.Models;

namespace Treatfighter.Internal.TreatFighterCalculator.Commands
{
    [CommandHandler(Treatfighter.Commands.TreatfighterCommand.UpdateFighterName)]
    class UpdateFighterNameCommand : BaseCommandHandler<FighterName>
    {
        public override bool Validate()
        {
            if (!TargetPlayer.HasRole(ChimaeraPlatform.Models.PlayerRoles.PrizeAuthor))
            {
                Logger.LogWarning($"[UpdateFighterName] {TargetPlayer.Name} does not have permission to do this.");
                return false;
            }

            // Without an AuthoredId, neither Update nor the undo below would have a key to work
            // with.
            if (Message.AuthoredId == Guid.Empty)
            {
                Logger.LogWarning($"[AdminCommands] Fighter name needs an authored id");
                return false;
            }

            return true;
        }

        public override void ExecutePending()
        {

        }

        public override void ExecuteUpdate()
        {
            FighterName.Update(Message, Index);
            Logger.Log($"[AdminCommands] Updated Fighter Name {Message.Name}");
        }

        public override void ExecuteUndo()
        {
            UndoLog.UndoAll<FighterName>(Message.AuthoredId, Index);
        }
    }
}
