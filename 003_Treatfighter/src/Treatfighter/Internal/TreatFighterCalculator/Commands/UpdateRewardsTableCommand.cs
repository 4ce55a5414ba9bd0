/*
 * Admin handler for UpdateRewardsTable messages carrying an AuthoredActivityRewardsTable. Validate
 * stops at the first failed check with a warning. It requires an admin, a non-empty AuthoredId, a
 * name, at least one reward, and for each reward a stored record for whatever its type references.
 * ExecuteUpdate passes the message to ActivityRewardsTable.Update with the command Index.
 * ExecuteUndo reverses the update in three steps: it destroys the trailing run of consecutive
 * reward Ids, restores rewards deleted at this block height, and then undoes the table through
 * UndoLog.
 */
using System.Collections.Generic;
using System.Linq;
using ChimaeraPlatform;
using ChimaeraPlatform.Models;
using ChimaeraPlatform.Storage;
using Treatfighter.Commands;
using TreatFighterCalculator.Models;
using Treatfighter.Models;

namespace Treatfighter.Internal.TreatFighterCalculator.Commands
{
    [CommandHandler(TreatfighterCommand.UpdateRewardsTable)]
    class UpdateRewardsTableCommand : BaseCommandHandler<AuthoredActivityRewardsTable>
    {
        public override bool Validate()
        {
            if (!TargetPlayer.HasRole(PlayerRoles.Admin))
            {
                Logger.LogWarning("[UpdateRewardsTable] " + TargetPlayer.Name + " does not have permission to do this.");
                return false;
            }

            if (Message.AuthoredId == System.Guid.Empty)
            {
                Logger.LogWarning("[AdminCommands] Reward table needs an authored id");
                return false;
            }

            if (string.IsNullOrEmpty(Message.Name))
            {
                Logger.LogWarning("[AdminCommands] Reward table needs a name");
                return false;
            }

            // Rewards is read directly, so it must be non-null. An empty list is rejected.
            if (Message.Rewards.Count == 0)
            {
                Logger.LogWarning("[AdminCommands] Reward table needs rewards");
                return false;
            }

            // i only feeds the warnings, giving the zero-based position of the reward that failed.
            int i = 0;
            foreach (AuthoredActivityReward ar in Message.Rewards)
            {
                // Each type is checked against the store it references, and Armor and Candy both
                // look up a Candy by CandyType. GeneratedRecipe, None and any other value fall to
                // default and pass without a lookup.
                switch (ar.Type)
                {
                    case RewardType.Animation:
                        Animation anim = StorageService.Single<Animation>(f => f.AuthoredId == ar.AnimationId);
                        if (anim == null)
                        {
                            Logger.LogWarning(string.Format("[AdminCommands] Reward table reward needs an animation {0}", i));
                            return false;
                        }
                        break;
                    case RewardType.Armor:
                        Candy candyArmor = StorageService.Single<Candy>(f => f.AuthoredId == ar.CandyType);
                        if (candyArmor == null)
                        {
                            Logger.LogWarning(string.Format("[AdminCommands] Reward table reward amor needs a candy type {0}", i));
                            return false;
                        }
                        break;
                    case RewardType.Candy:
                        Candy candyCandy = StorageService.Single<Candy>(f => f.AuthoredId == ar.CandyType);
                        if (candyCandy == null)
                        {
                            Logger.LogWarning(string.Format("[AdminCommands] Reward table candy reward needs a candy type {0}", i));
                            return false;
                        }
                        break;
                    case RewardType.CraftedRecipe:
                        Recipe recipeCrafted = StorageService.Single<Recipe>(f => f.AuthoredId == ar.CraftedRecipeId);
                        if (recipeCrafted == null)
                        {
                            Logger.LogWarning(string.Format("[AdminCommands] Reward table reward needs a crafted recipe {0}", i));
                            return false;
                        }
                        break;
                    case RewardType.Move:
                        FighterMoveBlueprint move = StorageService.Single<FighterMoveBlueprint>(f => f.AuthoredId == ar.MoveId);
                        if (move == null)
                        {
                            Logger.LogWarning(string.Format("[AdminCommands] Reward table reward needs a move {0}", i));
                            return false;
                        }
                        break;
                    case RewardType.List:
                        // A List reward must name a rewards table that is already stored, matched
                        // by AuthoredId against ListTableId.
                        ActivityRewardsTable lrt = StorageService.Single<ActivityRewardsTable>(tt => tt.AuthoredId == ar.ListTableId);
                        if (lrt == null)
                        {
                            Logger.LogWarning(string.Format("[AdminCommands] Reward table reward needs a list table {0}", i));
                            return false;
                        }
                        break;
                    default:
                        break;
                }
                i++;
            }

            return true;
        }

        public override void ExecutePending()
        {
            
        }

        public override void ExecuteUpdate()
        {
            ActivityRewardsTable.Update(Message, Index);

            Logger.Log("[AdminCommands] Updated rewards table " + Message.Name);
        }

        public override void ExecuteUndo()
        {
            // The table is used directly below, so this undo requires it to be in storage.
            ActivityRewardsTable table = StorageService.Single<ActivityRewardsTable>(g => g.AuthoredId == Message.AuthoredId);

            Logger.Log(string.Format("[AdminCommands] Undo rewards table Destroying rewards {0}", table.Rewards.Count()));
            // Rewards are walked from the end, assuming table.Rewards lists them in ascending Id
            // order, so after Reverse rewards[0] holds the highest Id.
            List<ActivityReward> rewards = table.Rewards.ToList();
            rewards.Reverse();
            int offset = 0;

            // offset starts one above the highest Id and drops by one per reward, so only the
            // unbroken run of consecutive Ids at the top is destroyed. For example, Ids 3, 4, 7,
            // 8, 9 give an offset of 10, which destroys 9, 8 and 7 and then stops at 4 because
            // offset is 6. An empty table leaves offset at 0 and the loop does nothing.
            if (rewards.Count > 0)
                offset = rewards[0].Id + 1;
            foreach (ActivityReward r in rewards)
            {
                offset--;
                if (offset != r.Id)
                    break;

                r.Destroy(false);
            }


            // This restores the table's rewards whose DeletedHeight equals the current block
            // height, loading with true so rows already marked deleted can match.
            StorageService.Load<ActivityReward>(b => b.TableId == table.Id && b.DeletedHeight == Chimaera.CurrentBlockHeight, true).RestoreAll();

            // The table record is reverted last, using the same AuthoredId and Index that
            // ExecuteUpdate used.
            UndoLog.UndoAll<ActivityRewardsTable>(Message.AuthoredId, Index);

            Logger.Log(string.Format("[AdminCommands] Undid edit to rewards table {0} {1}", table.Id, Message.Name));
        }
    }
}
