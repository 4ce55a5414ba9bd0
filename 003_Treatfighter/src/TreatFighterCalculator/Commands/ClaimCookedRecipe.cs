/*
 * Handles a command that claims a cooked recipe instance, identified by Message, for the target
 * player. Validate loads the recipe instance and the fighter it created into fields. It rejects
 * the command, sending an error and logging a warning, unless the player owns a cooked instance
 * whose fighter exists and has an empty InventoryId. ExecutePending and ExecuteUpdate only read
 * those fields, so Validate must run before them. ExecuteUpdate moves the fighter into the
 * player's inventory, deletes the instance and updates prestige, while ExecuteUndo reloads both
 * records itself and reverses this only for a claim made in the current block at this command's
 * Index.
 */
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
    [CommandHandler(TreatfighterCommand.ClaimCookedRecipe)]
    public class ClaimCookedRecipe : BaseCommandHandler<int>
    {
        /// <summary>
        /// Set by Validate and by ExecuteUndo, and read by ExecuteUpdate, which does no lookups of
        /// its own.
        /// </summary>
        private RecipeInstance _recipeInstance;
        private Fighter fighter;

        public override bool Validate()
        {
            // Message is used as the key of the recipe instance being claimed.
            _recipeInstance = StorageService.Single<RecipeInstance>(Message);
            const string type = "Claim Cooked Recipe";
            string message = "Could not validate command.";

            if (_recipeInstance == null)
            {
                message = $"Recipe instance does not exist. {Message}.";
                SendCommandError(type, message);
                Logger.LogWarning($"[{type}] {message}");
                return false;
            }

            if (TargetPlayer.Owns(_recipeInstance) == false)
            {
                message = $"Recipe instance is not owned by player {TargetPlayer}. {Message}.";
                SendCommandError(type, message);
                Logger.LogWarning($"[{type}] {message}");
                return false;
            }

            if (_recipeInstance.State != ActivityState.Cooked)
            {
                message = $"Recipe instance is not cooked. {Message}.";
                SendCommandError(type, message);
                Logger.LogWarning($"[{type}] {message}");
                return false;
            }

            fighter = StorageService.Single<Fighter>(_recipeInstance.CreatedFighterId);

            if (fighter == null)
            {
                message = $"Recipe instance has not created a fighter. {Message}.";
                SendCommandError(type, message);
                Logger.LogWarning($"[{type}] {message}");
                return false;
            }

            // An empty InventoryId marks a fighter that sits in no inventory; any other value
            // blocks a second claim of the same fighter.
            if (fighter.InventoryId != string.Empty)
            {
                message = $"Fighter is already owned by {fighter.Inventory}.";
                SendCommandError(type, message);
                Logger.LogWarning($"[{type}] {message}");
                return false;
            }

            var inventory = TargetPlayer.GetInventory();
            // The command is rejected only when AvailableTreatSlots is negative; a count of zero
            // passes.
            if (inventory.AvailableTreatSlots < 0)
            {
                message = $"Claiming {_recipeInstance} would cause {TargetPlayer} to exceed their inventory slots!";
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
            // Placing the fighter in the player's inventory is the award itself; ExecuteUndo sets
            // InventoryId back to string.Empty.
            fighter.InventoryId = TargetPlayer.Id;
            fighter.Save();
            // ExecuteUndo compares this value with its own Index, so it is assigned before Delete.
            _recipeInstance.ClaimedIndex = Index;
            _recipeInstance.Delete();
            // The callback counts the recipe and sweetener instances that still reference the same
            // AppliedGoodyId; the null-conditional skips the call when no goody is attached.
            _recipeInstance.AppliedGoody?.DeleteIfDepleted(()=>StorageService.Load<RecipeInstance>(e => e.AppliedGoodyId == _recipeInstance.AppliedGoodyId).Count() + StorageService.Load<SweetenerInstance>(e => e.AppliedGoodyId == _recipeInstance.AppliedGoodyId).Count());
            Logger.Log($"[ClaimCookedRecipe] Awarded fighter: {fighter}");
            // Prestige is recomputed last, after the fighter has been saved into the inventory.
            TargetPlayer.UpdatePrestige();
        }

        public override void ExecuteUndo()
        {
            // Unlike Validate, the lookup passes true, since the instance sought here is the one
            // ExecuteUpdate deleted.
            _recipeInstance = StorageService.Single<RecipeInstance>(Message, true);
            if (_recipeInstance == null)
            {
                Logger.LogWarning($"[ClaimCookedRecipe] Undo failed. No recipe was found {Message}");
                return;
            }
            if (TargetPlayer.Owns(_recipeInstance) == false)
            {
                Logger.LogWarning($"[ClaimCookedRecipe] Undo failed. No recipe {Message} not owned by {TargetPlayer.Id}");
                return;
            }
            fighter = StorageService.Single<Fighter>(_recipeInstance.CreatedFighterId);
            if (fighter == null)
            {
                Logger.LogWarning($"[ClaimCookedRecipe] Undo failed. No fighter was found {_recipeInstance.CreatedFighterId} for recipe {Message}");
                return;
            }

            // Both must match: DeletedHeight equal to the current block height and ClaimedIndex
            // equal to this command's Index. Example: a recipe claimed by command index 3 at this
            // height is not undone by command index 4, nor by any command in a later block.
            if (_recipeInstance.DeletedHeight != Chimaera.CurrentBlockHeight || _recipeInstance.ClaimedIndex != Index)
            {
                Logger.LogWarning($"[ClaimCookedRecipe] Undo failed. Recipe {Message} wasn't claimed this block. Instead {_recipeInstance.DeletedHeight}");
                return;
            }

            // Clearing InventoryId returns the fighter to the unclaimed state that Validate
            // requires.
            fighter.InventoryId = string.Empty;
            fighter.Save();

            _recipeInstance.Restore();
            // Finish re-adding inventory items.
            if (_recipeInstance.AppliedGoodyId > 0 && _recipeInstance.AppliedGoody.IsDeleted) _recipeInstance.AppliedGoody.Restore();
            // Prestige is recomputed after the fighter has left the inventory, mirroring the end
            // of ExecuteUpdate.
            TargetPlayer.UpdatePrestige();

            Logger.Log($"[ClaimCookedRecipe] Undo claim {Message} {_recipeInstance}");
        }
    }
}
