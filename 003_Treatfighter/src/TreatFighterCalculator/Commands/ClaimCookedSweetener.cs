/*
 * Handles a command that claims a cooked sweetener instance, identified by Message, for the target
 * player. Validate loads the sweetener and the fighter it was applied to into fields, and rejects
 * the command unless the player owns both and the sweetener is cooked. ExecuteUpdate reads those
 * fields, so Validate must run before it. It grants every ActivityRewardInstance tied to the
 * sweetener to the player's inventory and that fighter, deletes the rewards and the sweetener, and
 * hands the applied goody a count of its remaining users. ExecuteUndo reloads everything and, only
 * for a claim at this block height and Index, restores the records and undoes the rewards in
 * reverse order.
 */
using System.Collections.Generic;
using System.Linq;
using ChimaeraPlatform;
using ChimaeraPlatform.Interfaces;
using ChimaeraPlatform.Storage;
using Newtonsoft.Json.Linq;
using Treatfighter;
using Treatfighter.Commands;
using Treatfighter.Models;
using TreatFighterCalculator.Models;

namespace TreatFighterCalculator.Commands
{
    [CommandHandler(TreatfighterCommand.ClaimCookedSweetener)]
    public class ClaimCookedSweetener : BaseCommandHandler<int>
    {
        /// <summary>
        /// Set by Validate and by ExecuteUndo; ExecuteUpdate relies on the values Validate left
        /// here.
        /// </summary>
        private SweetenerInstance sweetener;
        private Fighter fighter;

		public override bool Validate()
        {
            sweetener = StorageService.Single<SweetenerInstance>(this.Message);
            const string type = "Claim Cooked Sweetener";
            string message = "Could not validate command.";

            if (sweetener == null)
            {
                message = $"Sweetener instance does not exist. {Message}.";
                SendCommandError(type, message);
                Logger.LogWarning($"[{type}] {message}");
                return false;
            }

            if (TargetPlayer.Owns(sweetener) == false)
            {
                message = $"Sweetener instance is not owned by player {TargetPlayer}. {Message}.";
                SendCommandError(type,message);
                Logger.LogWarning($"[{type}] {message}");
                return false;
            }


            if (sweetener.State != ActivityState.Cooked)
            {
                message = $"Sweetener instance is not cooked. {Message}.";
                SendCommandError(type, message);
                Logger.LogWarning($"[{type}] {message}");
                return false;
            }

            fighter = StorageService.Single<Fighter>(sweetener.FighterId);

            if (fighter == null)
            {
                message = $"Sweetener instance has not sweetened a fighter. {Message}.";
                SendCommandError(type, message);
                Logger.LogWarning($"[{type}] {message}");
                return false;
            }
            // Unlike a recipe claim, which needs an unowned fighter, a sweetener claim needs the
            // fighter to already belong to the player.
            if (TargetPlayer.Owns(fighter) == false)
            {
                message = $"Fighter is not owned by {TargetPlayer}.";
                SendCommandError(type, message);
                Logger.LogWarning($"[{type}] {message}");
                return false;
            }

            return true;
        }

        public override void ExecutePending()
        {
            ExecuteUpdate();
        }

        public override void ExecuteUpdate()
        {
            // Grant and Undo take a list of fighters, so the single fighter is wrapped in a
            // one-element list; ExecuteUndo builds the same list.
            var list = new List<Fighter> { fighter };
            // ToList materialises the query, so that ForEach can run and DeleteAll then acts on
            // the same set of rewards that was granted.
            var rewards = StorageService.Load<ActivityRewardInstance>(r => r.SweetenerId == sweetener.Id).ToList();
            var inventory = TargetPlayer.GetInventory();
            // Each reward is granted with RewardSource.Sweetener and the sweetener's Id, the same
            // pair that ExecuteUndo passes to Undo.
            rewards.ForEach(r => r.Grant(inventory, list, RewardSource.Sweetener, sweetener.Id));
            rewards.DeleteAll();
            // ExecuteUndo compares this value with its own Index, so it is assigned before Delete.
            sweetener.ClaimedIndex = Index;
            sweetener.Delete();
            // The callback counts the sweetener and recipe instances that still reference the same
            // AppliedGoodyId; nothing runs when no goody is attached.
            sweetener.AppliedGoody?.DeleteIfDepleted(()=>StorageService.Load<SweetenerInstance>(e => e.AppliedGoodyId == sweetener.AppliedGoodyId).Count() + StorageService.Load<RecipeInstance>(e => e.AppliedGoodyId == sweetener.AppliedGoodyId).Count());
            Logger.Log($"[ClaimCookedSweetener] Sweetened fighter: {fighter}");
        }

        public override void ExecuteUndo()
        {
            // Passes true, unlike Validate, since the sweetener sought here is the one
            // ExecuteUpdate deleted.
            sweetener = StorageService.Single<SweetenerInstance>(Message, true);
            if (sweetener == null)
            {
                Logger.LogWarning($"[ClaimCookedSweetener] Undo failed. Sweetener not found {Message}");
                return;
            }
            if (TargetPlayer.Owns(sweetener) == false)
            {
                Logger.LogWarning($"[ClaimCookedSweetener] Undo failed. Sweetener {Message} not owned by {TargetPlayer}");
                return;
            }

            // Here the fighter comes from the sweetener's Fighter property instead of a storage
            // lookup by FighterId, as in Validate.
            fighter = sweetener.Fighter;
            if (fighter == null)
            {
                Logger.LogWarning($"[ClaimCookedSweetener] Undo failed. Fighter not found {sweetener.FighterId}");
                return;
            }
            if (TargetPlayer.Owns(fighter) == false)
            {
                Logger.LogWarning($"[ClaimCookedSweetener] Undo failed. Fighter {fighter.Id} not owned by {TargetPlayer}");
                return;
            }
            // Undo proceeds only for the claim made at this block height by the command with this
            // Index; any other claim is left as it is.
            if (sweetener.DeletedHeight != Chimaera.CurrentBlockHeight || sweetener.ClaimedIndex != Index)
            {
                Logger.LogWarning($"[ClaimCookedSweetener] Undo failed. Sweetener {sweetener} not cooked this block.");
                return;
            }

            var list = new List<Fighter> { fighter };
            sweetener.Restore();
            // The rewards removed by DeleteAll in ExecuteUpdate are loaded with true and restored
            // before their effects are undone.
            var rewards = StorageService.Load<ActivityRewardInstance>(r => r.SweetenerId == sweetener.Id, true);
            rewards.RestoreAll();
            // Rewards are undone in reverse of their loaded order: rewards A, B, C are undone as
            // C, B, A.
            rewards.Reverse().ForEach(r=>r.Undo(list, RewardSource.Sweetener,sweetener.Id));
            // Finish re-adding inventory items.
            if (sweetener.AppliedGoodyId > 0 && sweetener.AppliedGoody.IsDeleted) sweetener.AppliedGoody.Restore();

            Logger.Log($"[ClaimCookedSweetener] Undid {sweetener.Id} on {fighter.Id}");
        }
    }
}
