/*
 * Validates and applies a Goody update from a PrizeAuthor player. Validate requires a non-empty
 * AuthoredId, Name and Description, non-zero Price and Uses, and a non-zero ReductionPercent, and
 * stops at the first failing check. ExecuteUpdate writes the message through Goody.Update with
 * Index, and ExecuteUndo reverses it with UndoLog.UndoAll using the same key.
 */
using System;
using ChimaeraPlatform;
using ChimaeraPlatform.Storage;
using TreatFighterCalculator.Models;

namespace Treatfighter.Internal.TreatFighterCalculator.Commands
{
    [CommandHandler(Treatfighter.Commands.TreatfighterCommand.UpdateGoody)]
    class UpdateGoodyCommand : BaseCommandHandler<Goody>
    {
        public override bool Validate()
        {
            if (!TargetPlayer.HasRole(ChimaeraPlatform.Models.PlayerRoles.PrizeAuthor))
            {
                Logger.LogWarning($"[UpdateGoody] {TargetPlayer.Name} does not have permission to do this.");
                return false;
            }
            if (Message.AuthoredId == Guid.Empty)
            {
                Logger.LogWarning($"[AdminCommands] Goody needs an authored id");
                return false;
            }

            if (String.IsNullOrEmpty(Message.Name))
            {
                Logger.LogWarning($"[AdminCommands] Goody needs a name");
                return false;
            }

            if (String.IsNullOrEmpty(Message.Description))
            {
                Logger.LogWarning($"[AdminCommands] Goody needs a description");
                return false;
            }

            if (Message.Price == 0)
            {
                Logger.LogWarning($"[AdminCommands] Goody needs a Price");
                return false;
            }

            if (Message.Uses == 0)
            {
                Logger.LogWarning($"[AdminCommands] Goody needs a Uses");
                return false;
            }

            // ReductionPercent is a float, so zero is tested against float.Epsilon, the smallest
            // positive float. In practice only 0 and -0 fail this test, while values such as 0.25
            // or -0.25 pass.
            if(Math.Abs(Message.ReductionPercent) < float.Epsilon)
            {
                Logger.LogWarning($"[AdminCommands] Goody needs a ReductionPercent");
                return false;
            }

            return true;
        }

        public override void ExecutePending()
        {

        }

        public override void ExecuteUpdate()
        {
            Goody.Update(Message, Index);
            Logger.Log($"[AdminCommands] Updated goody {Message.Name}");
        }

        public override void ExecuteUndo()
        {
            UndoLog.UndoAll<Goody>(Message.AuthoredId, Index);
        }
    }
}
