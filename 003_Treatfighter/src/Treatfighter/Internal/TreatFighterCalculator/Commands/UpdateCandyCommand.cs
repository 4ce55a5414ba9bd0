/*
 * Applies a Candy message as an update. Validate checks only the PrizeAuthor role and none of the
 * message's fields. ExecuteUpdate passes the message and the command's Index to Candy.Update, and
 * ExecuteUndo calls UndoLog.UndoAll with the same AuthoredId and Index.
 */
using System;
using ChimaeraPlatform;
using ChimaeraPlatform.Storage;
using TreatFighterCalculator.Models;

namespace Treatfighter.Internal.TreatFighterCalculator.Commands
{
    [CommandHandler(Treatfighter.Commands.TreatfighterCommand.UpdateCandy)]
    class UpdateCandyCommand : BaseCommandHandler<Candy>
    {
        public override bool Validate()
        {
            if (!TargetPlayer.HasRole(ChimaeraPlatform.Models.PlayerRoles.PrizeAuthor))
            {
                Logger.LogWarning($"[UpdateCandy] {TargetPlayer.Name} does not have permission to do this.");
                return false;
            }

            return true;
        }

        public override void ExecutePending()
        {

        }

        public override void ExecuteUpdate()
        {
            Candy.Update(Message, Index);
            Logger.Log($"[AdminCommands] Updated Candy {Message.Name}");
        }

        public override void ExecuteUndo()
        {
            // The undo is keyed by the message's AuthoredId and this command's Index, the same
            // pair that ExecuteUpdate passed to Candy.Update.
            UndoLog.UndoAll<Candy>(Message.AuthoredId, Index);
        }
    }
}
