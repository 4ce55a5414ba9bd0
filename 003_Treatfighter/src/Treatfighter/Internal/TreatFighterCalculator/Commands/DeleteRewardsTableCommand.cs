/*
 * Deletes an activity rewards table found by its AuthoredId, together with the ActivityReward rows
 * whose TableId points at it. Validate needs the PrizeAuthor role and a matching table, and keeps
 * the table in a field for ExecuteUpdate. ExecuteUndo fetches the table again, restores it, and
 * then restores only the rewards whose DeletedHeight is the current block height.
 */
using System;
using System.Linq;
using ChimaeraPlatform;
using ChimaeraPlatform.Models;
using ChimaeraPlatform.Storage;
using Treatfighter.Models;

namespace Treatfighter.Internal.TreatFighterCalculator.Commands
{
    [CommandHandler(Treatfighter.Commands.TreatfighterCommand.DeleteRewardsTable)]
    class DeleteRewardsTableCommand : BaseCommandHandler<Guid>
    {
        ActivityRewardsTable table;

        public override bool Validate()
        {
            if (!TargetPlayer.HasRole(PlayerRoles.PrizeAuthor))
            {
                Logger.LogWarning($"[DeleteRewardsTable] {TargetPlayer.Name} does not have permission to do this.");
                return false;
            }

            table = StorageService.Single<ActivityRewardsTable>(a => a.AuthoredId == Message);
            // A missing table fails validation without logging a warning, unlike the permission
            // check above.
            return table != null;
        }

        public override void ExecutePending()
        {

        }

        public override void ExecuteUpdate()
        {
            table.Delete();
            // Rewards are matched on the table's storage Id, not on its AuthoredId.
            StorageService.Load<ActivityReward>(r => r.TableId == table.Id).DeleteAll();
            Logger.Log($"[AdminCommands] Deleted recipe {table.Id}");
        }

        public override void ExecuteUndo()
        {
            table = StorageService.Single<ActivityRewardsTable>(a => a.AuthoredId == Message, true);
            table.Restore();
            // Only rewards whose DeletedHeight equals the current block height are restored, so
            // rewards deleted in earlier blocks stay deleted when the table comes back.
            StorageService.Load<ActivityReward>(r => r.TableId == table.Id && r.DeletedHeight == Chimaera.CurrentBlockHeight, true).RestoreAll();
        }
    }
}
