/*
 * Claims the stored rewards of a completed expedition for the player who owns its fighter.
 * Validate loads the expedition named in the message and requires Complete state and ownership of
 * its fighter, keeping both in fields for the execute methods. Pending execution runs the update
 * path, which grants each reward row, deletes the rows and the expedition, records the command
 * index on the expedition and may delete the goody applied to it. Undo reverses this only for an
 * expedition deleted in the current block by a command with the same index, restoring the
 * expedition, its rewards and a deleted goody.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using ChimaeraPlatform;
using ChimaeraPlatform.Models;
using ChimaeraPlatform.Storage;
using ChimaeraPlatform.Interfaces;
using Treatfighter.Activities;
using Treatfighter.Commands;
using Treatfighter.Models;
using TreatFighterCalculator.Models;

namespace Treatfighter.Internal
{
    /// <summary>
    /// Command payload; JsonRequired makes deserialization fail when the "eid" key is absent.
    /// </summary>
    public struct ClaimExpeditionRewardsData
    {
        [JsonProperty("eid"), JsonRequired]
        public int ExpeditionId { get; set; }
    }

    [CommandHandler(TreatfighterCommand.ClaimExpeditionRewards)]
    internal class ClaimExpeditionRewards : BaseCommandHandler<ClaimExpeditionRewardsData>
    {
        ExpeditionInstance expedition;
        Fighter fighter;

        public override bool Validate()
        {
            this.expedition = StorageService.Single<ExpeditionInstance>(this.Message.ExpeditionId);
            var commandName = "Claim Expedition Rewards";
            var errorMessage = "Could not validate command.";
            if (this.expedition == null)
            {
                errorMessage = $"Expedition {this.Message.ExpeditionId} no longer valid when {this.TargetPlayer.Name} tried to claim rewards!";
                this.SendCommandError(commandName, errorMessage);
                Logger.LogWarning($"[{commandName}] {errorMessage}");
                return false;
            }

            if (this.expedition.State != ActivityState.Complete)
            {
                errorMessage = $"Expedition {this.Message.ExpeditionId} isn't finished when {this.TargetPlayer.Name} tried to claim rewards! {this.expedition.State} {this.expedition.IsPending}";
                this.SendCommandError(commandName, errorMessage);
                Logger.LogWarning($"[{commandName}] {errorMessage}");
                return false;
            }

            // The fighter comes from the expedition, so ownership is checked against the
            // expedition's fighter rather than an id the player sent.
            this.fighter = this.expedition.Fighter;
            if (!this.TargetPlayer.Owns(this.fighter))
            {
                errorMessage = $"{this.TargetPlayer.Name} doesn't own {this.fighter.Id} claiming {this.Message.ExpeditionId} !";
                this.SendCommandError(commandName, errorMessage);
                Logger.LogWarning($"[{commandName}] {errorMessage}");
                return false;
            }
            return true;
        }

        public override void ExecutePending()
        {
            // Pending and confirmed execution grant rewards identically.
            this.ExecuteUpdate();
        }

        public override void ExecuteUpdate()
        {

            // Grant takes a list of fighters; here it only ever holds the expedition's fighter.
            var fighters = new List<Fighter>() { this.fighter };
            var inventory = this.TargetPlayer.GetInventory();
            // Reward rows are matched on the expedition id and the expedition's own PlayerId, not
            // the target player's id.
            var rewards = StorageService.Load<ActivityRewardInstance>( r => r.ExpeditionId == this.Message.ExpeditionId && r.PlayerId == this.expedition.PlayerId ).ToList();

            foreach ( var reward in rewards)
            {
                // Recipe rewards are only logged, not granted, while the inventory reports
                // IsRecipeLimit; every other reward is granted to the inventory and fighter list.
                if ((reward.Type == RewardType.CraftedRecipe || reward.Type == RewardType.GeneratedRecipe) && this.TargetPlayer.GetInventory().IsRecipeLimit)
                    Logger.LogWarning($"[ClaimExpeditionRewards] Player {this.TargetPlayer.Name} has reached maximum amount of inventory slots, {this.TargetPlayer.GetInventory().RecipeSlots}, for recipes. Current owned recipes:{ this.TargetPlayer.GetInventory().Recipes.Count() }.");
                else
                    reward.Grant( inventory, fighters, Models.RewardSource.Expedition, this.expedition.Id );
            }
            rewards.DeleteAll();
            Logger.Log($"[ClaimExpeditionRewards] Claimed expedition rewards: {this.expedition}");
            // ClaimedIndex stores this command's index so undo can tell which command in the block
            // made the claim.
            this.expedition.ClaimedIndex = this.Index;
            this.expedition.Delete();

            // Skipped when the expedition has no applied goody; otherwise DeleteIfDepleted gets a
            // callback counting expeditions that use the same goody id, evaluated after this
            // expedition was deleted.
            this.expedition.AppliedGoody?.DeleteIfDepleted( ()=> StorageService.Load<ExpeditionInstance>(e => e.AppliedGoodyId == this.expedition.AppliedGoodyId).Count() );
        }
        public override void ExecuteUndo()
        {
            // includeDeleted is needed because ExecuteUpdate deleted the expedition.
            this.expedition = StorageService.Single<ExpeditionInstance>(this.Message.ExpeditionId, includeDeleted: true);
            if (this.expedition == null)
            {
                Logger.LogWarning($"[ClaimExpeditionRewards] Undo failed. Expedition note found {this.Message.ExpeditionId}");
                return;
            }
            if (this.expedition.PlayerId != this.TargetPlayer.Id)
            {
                Logger.LogWarning($"[ClaimExpeditionRewards] Undo failed. Expedition {this.expedition.Id} doesn'd belong to {this.TargetPlayer.Id}");
                return;
            }
            if (this.expedition.State != ActivityState.Complete)
            {
                Logger.LogWarning($"[ClaimExpeditionRewards] Undo failed. Expedition {this.expedition.Id} not complete {this.expedition.State}");
                return;
            }
            // Both must match: deleted at the current block height and claimed by this command's
            // index; a claim made by another command in the same block is refused.
            if (this.expedition.DeletedHeight != Chimaera.CurrentBlockHeight || this.expedition.ClaimedIndex != this.Index)
            {
                Logger.LogWarning($"[ClaimExpeditionRewards] Undo failed. Expedition {this.expedition.Id} not claimed this block. {this.expedition.DeletedHeight}");
                return;
            }

            this.fighter = this.expedition.Fighter;
            if (!this.TargetPlayer.Owns(this.fighter))
            {
                Logger.LogWarning($"[ClaimExpeditionRewards] Undo failed. Expedition {this.expedition.Id} fighter {this.fighter} not owned by {this.TargetPlayer}");
                return;
            }
            this.expedition.Restore();

            if (this.fighter == null)
            {
                Logger.LogWarning($"[ClaimExpeditionRewards] Undo failed. Fighter not found. {this.expedition.FighterId}");
                return;
            }
            var fighters = new List<Fighter>() { this.fighter };
            // includeDeleted brings back the reward rows that ExecuteUpdate deleted.
            var rewards = StorageService.Load<ActivityRewardInstance>( r => r.ExpeditionId == this.Message.ExpeditionId && r.PlayerId == this.expedition.PlayerId, includeDeleted: true );
            // Rewards are undone in the reverse of their load order, the opposite of the order
            // they were granted in.
            rewards.Reverse().ForEach(r => r.Undo( fighters, RewardSource.Expedition, this.expedition.Id ) );
            rewards.RestoreAll();

            // The goody is restored only when one was applied (id above 0) and it is currently
            // deleted.
            if ( this.expedition.AppliedGoodyId > 0 && this.expedition.AppliedGoody.IsDeleted )
                this.expedition.AppliedGoody.Restore();

            Logger.Log($"[ClaimExpeditionRewards] Undo rewards for {this.Message.ExpeditionId} with {rewards.Count()} rewards");
        }
    }
}
