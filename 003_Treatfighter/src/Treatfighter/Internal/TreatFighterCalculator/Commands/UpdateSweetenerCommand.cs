/*
 * Validates and applies an AuthoredSweetener update from a PrizeAuthor player through
 * SweetenerBlueprint.Update. Validate requires AuthoredId, Name and Description, non-zero Duration
 * and Price, and exactly two RewardChoices. ExecuteUndo rebuilds the earlier child rows by hand.
 * It destroys the current choices and their required candies, restores the two highest-numbered
 * choices deleted at this block height, and restores each choice's top run of consecutively
 * numbered deleted candies. Finally it rolls back the blueprint itself through UndoLog.
 */
using System;
using System.Linq;
using ChimaeraPlatform;
using ChimaeraPlatform.Storage;
using TreatFighterCalculator.Models;

namespace Treatfighter.Internal.TreatFighterCalculator.Commands
{
    [CommandHandler(Treatfighter.Commands.TreatfighterCommand.UpdateSweetener)]
    class UpdateSweetenerCommand : BaseCommandHandler<AuthoredSweetener>
    {

        public override bool Validate()
        {
            if (!TargetPlayer.HasRole(ChimaeraPlatform.Models.PlayerRoles.PrizeAuthor))
            {
                Logger.LogWarning($"[UpdateSweetener] {TargetPlayer.Name} does not have permission to do this.");
                return false;
            }

            if (Message.AuthoredId == Guid.Empty)
            {
                Logger.LogWarning($"[AdminCommands] Sweetener needs an authored id");
                return false;
            }

            if (String.IsNullOrEmpty(Message.Name))
            {
                Logger.LogWarning($"[AdminCommands] Sweetener needs a name");
                return false;
            }

            if (String.IsNullOrEmpty(Message.Description))
            {
                Logger.LogWarning($"[AdminCommands] Sweetener needs a Description");
                return false;
            }

            if (Message.Duration == 0)
            {
                Logger.LogWarning($"[AdminCommands] Sweetener needs a duration");
                return false;
            }

            if (Message.Price == 0)
            {
                Logger.LogWarning($"[AdminCommands] Sweetener needs a Price");
                return false;
            }

            // ExecuteUndo relies on this two-choice rule, because it restores exactly two deleted
            // choices.
            if (Message.RewardChoices.Count != 2)
            {
                Logger.LogWarning($"[AdminCommands] Sweetener needs exactly 2 reward choices");
                return false;
            }

            return true;
        }

        public override void ExecutePending()
        {

        }

        public override void ExecuteUpdate()
        {
            SweetenerBlueprint.Update(Message, Index);
            Logger.Log($"[AdminCommands] Updated sweetener {Message.Name}");
        }

        public override void ExecuteUndo()
        {
            // The current blueprint is looked up by AuthoredId so that its storage Id can be used
            // to find the deleted child rows.
            var sweetener = StorageService.Single<SweetenerBlueprint>(g => g.AuthoredId == Message.AuthoredId);

            // Each choice's RequiredCandy rows are destroyed before the choices themselves,
            // walking the choices in reverse order.
            sweetener.RewardChoices.Reverse().ForEach(rc => rc.RequiredCandy.DestroyAll());
            sweetener.RewardChoices.DestroyAll();

            // This lookup filters only on blueprint Id and DeletedHeight, not on Index. Sorting by
            // descending Id puts the highest-numbered deleted choices first.
            var rewardChoices = StorageService.Load<SweetenerRewardChoice>(b => b.SweetenerBlueprintId == sweetener.Id
                                && b.DeletedHeight == Chimaera.CurrentBlockHeight, true).OrderByDescending(s => s.Id).ToList();

            // At least two deleted choices must exist at this height; with fewer, the List indexer
            // throws ArgumentOutOfRangeException.
            for (var i = 0; i < 2; i++)
            {
                var choice = rewardChoices[i];
                rewardChoices[i].Restore();

                var candies = StorageService.Load<SweetenerCandy>(sc => sc.SweetenerRewardChoiceId == choice.Id
                                                && sc.DeletedHeight == Chimaera.CurrentBlockHeight, true).OrderByDescending(c => c.Id).ToList();

                if (candies.Count > 0)
                {
                    // For example, with candy Ids sorted as 42, 41, 40, 37, id starts at 42.
                    // Candies 42, 41 and 40 are restored, and then 37 does not match the expected
                    // 39, so the loop stops.
                    var id = candies[0].Id; //first candy has a higher id than the rest
                    foreach (var candy in candies)
                    {
                        if (candy.Id != id)
                            break;
                        id--;
                        //restore them in reverse order
                        candy.Restore();
                    }
                }
            }

            // The blueprint row is reverted after its children, using the same AuthoredId and
            // Index key as the other update commands.
            UndoLog.UndoAll<SweetenerBlueprint>(Message.AuthoredId, Index);
            Logger.Log($"[AdminCommands] Undid sweetener {sweetener.Id} update!");
        }
    }
}
