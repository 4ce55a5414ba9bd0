/*
 * Validates and applies an AuthoredTournament update from a PrizeAuthor player through
 * TournamentBlueprint.Update. Validate checks fields in a fixed order and stops at the first
 * failure: role, AuthoredId, Name, BaseRollCount, Duration, base rewards table, WinnerRollCount,
 * then winner rewards table. Both table ids are matched against ActivityRewardsTable.AuthoredId.
 * ExecuteUndo reverts the update through UndoLog.UndoAll, keyed by AuthoredId and Index.
 */
using System;
using System.Linq;
using ChimaeraPlatform;
using ChimaeraPlatform.Storage;
using Treatfighter.Models;

namespace Treatfighter.Internal.TreatFighterCalculator.Commands
{
    [CommandHandler(Treatfighter.Commands.TreatfighterCommand.UpdateTournament)]
    class UpdateTournamentCommand : BaseCommandHandler<AuthoredTournament>
    {
        public override bool Validate()
        {
            if (!TargetPlayer.HasRole(ChimaeraPlatform.Models.PlayerRoles.PrizeAuthor))
            {
                Logger.LogWarning($"[UpdateTournament] {TargetPlayer.Name} does not have permission to do this.");
                return false;
            }

            if (Message.AuthoredId == Guid.Empty)
            {
                Logger.LogWarning($"[AdminCommands] Tournament needs an authored id");
                return false;
            }

            if (String.IsNullOrEmpty(Message.Name))
            {
                Logger.LogWarning($"[AdminCommands] Tournament needs a name");
                return false;
            }

            // Only zero fails this check and the Duration and WinnerRollCount checks below.
            if(Message.BaseRollCount == 0)
            {
                Logger.LogWarning($"[AdminCommands] Tournament needs a roll count");
                return false;
            }

            if(Message.Duration == 0)
            {
                Logger.LogWarning($"[AdminCommands] Tournament needs a duration");
                return false;
            }

            // Only the table's existence matters here; the variable is reused below for the winner
            // table check.
            var table = StorageService.Single<ActivityRewardsTable>(r => r.AuthoredId == Message.BaseRewardsTableId);
            if(table == null)
            {
                Logger.LogWarning($"[AdminCommands] Tournament needs a rewards table");
                return false;
            }

            if(Message.WinnerRollCount == 0)
            {
                Logger.LogWarning($"[AdminCommands] Tournament needs a winner roll count");
                return false;
            }

            // Nothing here requires the winner table to differ from the base table, so both ids
            // may name the same table.
            table = StorageService.Single<ActivityRewardsTable>(r => r.AuthoredId == Message.WinnerRewardsTableId);
            if (table == null)
            {
                Logger.LogWarning($"[AdminCommands] Tournament needs a winner rewards table");
                return false;
            }

            return true;
        }

        public override void ExecutePending()
        {

        }

        public override void ExecuteUpdate()
        {
            TournamentBlueprint.Update(Message, Index);
            Logger.Log($"[AdminCommands] Updated tournament {Message.Name}");
        }

        public override void ExecuteUndo()
        {
            // The stored TournamentBlueprint rows are rolled back, using the same AuthoredId and
            // Index pair that ExecuteUpdate passed to Update.
            UndoLog.UndoAll<TournamentBlueprint>(Message.AuthoredId, Index);
        }
    }
}
