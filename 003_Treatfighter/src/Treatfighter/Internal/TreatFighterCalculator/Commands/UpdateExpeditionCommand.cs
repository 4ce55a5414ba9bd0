/*
 * Validates an AuthoredExpedition from a PrizeAuthor player and writes it through
 * ExpeditionBlueprint.Update. Validate checks, in order: the role, a non-empty AuthoredId, a
 * non-empty Name, non-zero BaseRollCount and Duration, and that BaseRewardsTableId names an
 * existing ActivityRewardsTable. The first failing check logs a warning and stops validation.
 * ExecuteUndo reverts the update through UndoLog.UndoAll, keyed by AuthoredId and Index.
 */
using System;
using System.Linq;
using ChimaeraPlatform;
using ChimaeraPlatform.Storage;
using Treatfighter.Activities;
using Treatfighter.Models;

namespace Treatfighter.Internal.TreatFighterCalculator.Commands
{
    [CommandHandler(Treatfighter.Commands.TreatfighterCommand.UpdateExpedition)]
    class UpdateExpeditionCommand : BaseCommandHandler<AuthoredExpedition>
    {
        public override bool Validate()
        {
            if (!TargetPlayer.HasRole(ChimaeraPlatform.Models.PlayerRoles.PrizeAuthor))
            {
                Logger.LogWarning($"[UpdateExpedition] {TargetPlayer.Name} does not have permission to do this.");
                return false;
            }

            if (Message.AuthoredId == Guid.Empty)
            {
                Logger.LogWarning($"[AdminCommands] Expedition needs an authored id");
                return false;
            }

            if (String.IsNullOrEmpty(Message.Name))
            {
                Logger.LogWarning($"[AdminCommands] Expedition needs a name");
                return false;
            }

            // Only exactly zero fails this check and the Duration check below; any other value
            // passes.
            if (Message.BaseRollCount == 0)
            {
                Logger.LogWarning($"[AdminCommands] Expedition needs a roll count");
                return false;
            }

            if (Message.Duration == 0)
            {
                Logger.LogWarning($"[AdminCommands] Expedition needs a duration");
                return false;
            }

            // BaseRewardsTableId is compared with the table's AuthoredId, not its Id. The table is
            // only checked for existence and is not kept.
            var table = StorageService.Single<ActivityRewardsTable>(r => r.AuthoredId == Message.BaseRewardsTableId);
            if (table == null)
            {
                Logger.LogWarning($"[AdminCommands] Expedition needs a rewards table");
                return false;
            }

            return true;
        }

        public override void ExecutePending()
        {

        }

        public override void ExecuteUpdate()
        {
            ExpeditionBlueprint.Update(Message, Index);
            Logger.Log($"[AdminCommands] Updated expedition {Message.Name}");
        }

        public override void ExecuteUndo()
        {
            // The type argument is ExpeditionBlueprint, the stored type that Update wrote, rather
            // than the AuthoredExpedition message type.
            UndoLog.UndoAll<ExpeditionBlueprint>(Message.AuthoredId, Index);
        }
    }
}
