/*
 * Handles the cook-recipe command for a player. Validate looks up the recipe instance and checks
 * its state, the crystal balance, ownership and ingredients; when the recipe requires a fighter
 * quality it also checks the supplied fighter, then counts free treat slots. The instance, recipe
 * and fighter it finds are kept in fields, so ExecuteUpdate (which ExecutePending also runs) must
 * follow a successful Validate. ExecuteUpdate takes the candy and crystals, deletes the fighter,
 * applies a goody and marks the instance Running at the current block height. ExecuteUndo looks
 * everything up again and reverses those steps, but only for an instance started in the current
 * block.
 */
using System;
using System.Linq;
using ChimaeraPlatform;
using ChimaeraPlatform.Storage;
using ChimaeraPlatform.Models;
using Newtonsoft.Json;
using Treatfighter.Models;
using Treatfighter.Activities;
using Treatfighter.Commands;
using Treatfighter.Interfaces;
using TreatFighterCalculator.Models;

namespace Treatfighter.Internal
{
	using ActivityState = ChimaeraPlatform.Interfaces.ActivityState;

    /// <summary>
    /// Command payload; only rid is required when deserializing, so a missing fid or bid leaves
    /// that value at 0.
    /// </summary>
    public struct CookRecipeMessage
    {
        [JsonProperty("rid"), JsonRequired]
        public int RecipeId { get; set; }

        [JsonProperty("fid")]
        public int FighterId { get; set; }
		
		/// <summary>
		/// Used only when the rid lookup fails or finds an instance the player doesn't own; it is
		/// then matched against RecipeInstance.RecipeId to find one of the player's own instances
		/// of that recipe.
		/// </summary>
		[JsonProperty("bid")]
		public int BlueprintId { get; set; }
	}

    [CommandHandler(TreatfighterCommand.CookRecipe)]
    class CookRecipe : BaseCommandHandler<CookRecipeMessage>
    {
        /// <summary>
        /// Set by Validate and read by ExecuteUpdate; it stays null when the recipe needs no
        /// fighter, and ExecuteUpdate relies on that to skip the delete and the sacrifice log.
        /// </summary>
        Fighter fighter = null;
        Recipe recipe = null;
		RecipeInstance recipeInstance;

        public override bool Validate()
        {
			recipeInstance = StorageService.Single<RecipeInstance>(Message.RecipeId);

			var name = "Cook Recipe";

            var reason = "Could not validate command.";

			if (recipeInstance == null || !TargetPlayer.Owns(recipeInstance))
			{
				// Fallback lookup: one of the player's Unstarted instances of the given blueprint.
				// This lets a client that sent an unknown or foreign id still cook one of its own.
				recipeInstance = StorageService.Single<RecipeInstance>(r => (r.RecipeId == Message.BlueprintId && r.InventoryId == TargetPlayer.Id && r.State == ActivityState.Unstarted));
			}

			if (recipeInstance == null)
            {
                reason = String.Format("Recipe instance {0} doesn't exist.", Message.RecipeId);
                SendCommandError(name, reason);
                Logger.LogWarning("[" + name + "] " + reason);
                return false;
            }

			// Refuses an instance that the storage service doesn't yet report as persistent, and
			// tells the player to wait for confirmation.
			if (!StorageService.IsPersistent(recipeInstance))
			{
				reason = String.Format("Recipe instance {0} is still pending. Please wait for confirmation. {1}", Message.RecipeId, Message.RecipeId);
				SendCommandError(name, reason);
				Logger.LogWarning("[" + name + "] " + reason);
				return false;
			}

			// Rejects Running and any state ordered after it, so only states below Running can be
			// cooked.
			if(recipeInstance.State >= ActivityState.Running)
            {
                reason = String.Format("Recipe instance {0} is already cooking. {1}", Message.RecipeId, Message.RecipeId);
                SendCommandError(name, reason);
                Logger.LogWarning("[" + name + "] " + reason);
                return false;
            }

            if(!TargetPlayer.CheckBalance(recipeInstance.CookCost))
            {
                reason = "Player (" + TargetPlayer.Name + ") doesn't have enough Crystals.";
                SendCommandError(name, reason);
                Logger.LogWarning("[" + name + "] " + reason);
                return false;
            }

            if(!TargetPlayer.Owns(recipeInstance))
            {
                reason = String.Format("Player ({0}) doesn't own recipe {1}.", TargetPlayer.Name, Message.RecipeId);
                SendCommandError(name, reason);
                Logger.LogWarning("[" + name + "] " + reason);
                return false;
            }

            if(!recipeInstance.HasIngredients)
            {
                reason = String.Format("Player ({0}) didn't have enough ingredients to cook {1}.", TargetPlayer.Name, Message.RecipeId);
                SendCommandError(name, reason);
                Logger.LogWarning("[" + name + "] " + reason);
                return false;
            }

			var playerInv = TargetPlayer.GetInventory();
			// Number of free treat slots the cook needs: 1 by default, lowered to 0 below once a
			// supplied fighter has passed every check.
			int slotCheck = 1;

			recipe = recipeInstance.Recipe;

			// Any quality above None means a fighter must be supplied, owned, of at least that
			// quality and Available; that fighter is consumed in ExecuteUpdate.
			if (recipe.RequiredFighterQuality > Quality.None)
            {
                if(Message.FighterId == 0)
                {
                    reason = "A fighter is required; no fighter supplied.";
                    SendCommandError(name, reason);
                    Logger.LogWarning("[" + name + "] " + reason);
                    return false;
                }

                fighter = StorageService.Single<Fighter>(Message.FighterId);
                if(fighter == null)
                {
                    reason = String.Format("A fighter is required; supplied fighter id not found. {0}", Message.FighterId);
                    SendCommandError(name, reason);
                    Logger.LogWarning("[" + name + "] " + reason);
                    return false;
                }

                if(!TargetPlayer.Owns(fighter))
                {
                    reason = String.Format("Player doesn't own fighter. {0}", fighter.Id);
                    SendCommandError(name, reason);
                    Logger.LogWarning("[" + name + "] " + reason);
                    return false;
                }

                // Qualities are compared by order: a recipe requiring a higher quality than the
                // fighter has is refused, and an equal quality passes.
                if(recipe.RequiredFighterQuality > fighter.Quality)
                {
                    reason = "Fighter isn't the required quality.";
                    SendCommandError(name, reason);
                    Logger.LogWarning("[" + name + "] " + reason);
                    return false;
                }

                if(fighter.Status != FighterStatus.Available)
                {
                    reason = "Fighter isn't currently available.";
                    Logger.LogWarning(String.Format("Status of {0} is {1} {2}", fighter.Id, fighter.Status, fighter.Activity?.Id));
                    SendCommandError(name, reason);
                    Logger.LogWarning("[" + name + "] " + reason);
                    return false;
                }

				slotCheck = 0;
            }
            
			// Example: with 0 available slots, a recipe needing no fighter fails (0 < 1), while
			// one that sacrifices a fighter passes (0 < 0 is false).
			if (playerInv.AvailableTreatSlots < slotCheck)
            {
                reason = "Player " + TargetPlayer.Id + " doesn't have enough roster slots left.";
                SendCommandError(name, reason);
                Logger.LogWarning("[" + name + "] " + reason);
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
			var playerInv = TargetPlayer.GetInventory();

			// Precondition: Validate has succeeded on this handler, since recipe and
			// recipeInstance come from it.
			playerInv.DeductCandy(recipe.RequiredCandy);
            playerInv.SpendCrystals(recipeInstance.CookCost);

			// Removes the sacrificed fighter; the null-conditional skips this when no fighter was
			// required.
			fighter?.Delete();

            if (recipe.RequiredFighterQuality > Quality.None)
            {
                // Prestige is recomputed only on the path where a fighter was removed.
                TargetPlayer.UpdatePrestige();
            }

            // The goody is looked up after the costs are taken. ExecuteUndo later reverses a goody
            // through the instance's AppliedGoodyId.
            var goody = recipeInstance.GetApplicableGoody(playerInv);
            if (goody != null)
            {
                goody.Use(recipeInstance);
            }

            recipeInstance.State = ActivityState.Running;
            // ExecuteUndo compares this start block against the current height, which limits undo
            // to the same block.
            recipeInstance.StartBlock = Chimaera.CurrentBlockHeight;
            recipeInstance.Save();

            if(fighter != null)
            {
                Logger.Log(String.Format("[Treatfighter] Cook Recipe {0}({1}) sacrificed {2}", recipe.Name, fighter.Id, fighter.Name));
            }
            else
            {
                Logger.Log(String.Format("[Treatfighter] Cook Recipe {0} {1}", recipe.Name, recipeInstance.Id));
            }
        }

        public override void ExecuteUndo()
        {
			// The fields from Validate aren't relied on here; the instance is found again, first
			// by id and then by blueprint.
			recipeInstance = StorageService.Single<RecipeInstance>(Message.RecipeId);

			if (recipeInstance == null || !TargetPlayer.Owns(recipeInstance))
			{
				//find in-progress recipes of this type, and undo the last one
				var instances = StorageService.Load<RecipeInstance>(r => (r.RecipeId == Message.BlueprintId && r.InventoryId == TargetPlayer.Id && r.State == ActivityState.Running)).ToList();
				// Several running instances of the blueprint may match, and the last one in loaded
				// order is taken. An empty result leaves recipeInstance null, and the undo stops
				// below.
				if (instances.Count > 0)
					recipeInstance = instances[instances.Count - 1];
			}

			if(recipeInstance == null)
            {
                Logger.LogWarning(String.Format("[UndoCookRecipe] Undo failed. Recipe {0} not found for {1} of type {2}", Message.RecipeId, TargetPlayer.Name, Message.BlueprintId));
                return;
            }

            // Example: an instance started at block 500 can only be undone while the current
            // height is still 500; at 501 the undo is logged and skipped.
            if (recipeInstance.StartBlock != Chimaera.CurrentBlockHeight)
            {
                Logger.LogWarning(String.Format("[CookRecipe] Undo failed. Recipe {0} not cooked this block.", recipeInstance.Id));
                return;
            }

            if(!TargetPlayer.Owns(recipeInstance))
            {
                Logger.LogWarning(String.Format("[CookRecipe] Undo failed. Recipe {0} not owned by {1}", recipeInstance.Id, TargetPlayer));
                return;
            }

			if (recipeInstance.State != ActivityState.Running)
			{
				Logger.LogWarning(String.Format("[CookRecipe] Undo failed. Recipe {0} not running {1}", recipeInstance.Id, recipeInstance.State));
				return;
			}

			// Reverses the effects of ExecuteUpdate: the state and start block are reset, the
			// crystals refunded, and each candy kind in RequiredCandy is granted back by its
			// amount.
			recipeInstance.State = ActivityState.Unstarted;
            recipeInstance.StartBlock = 0;

			recipe = recipeInstance.Recipe;

			TargetPlayer.AwardCrystals(recipeInstance.CookCost);
            recipe.RequiredCandy.ForEach(kv => TargetPlayer.GetInventory().GrantCandy(kv.Key, kv.Value));

			if (recipeInstance.AppliedGoodyId != 0)
			{
				// Loaded with the flag that includes deleted records, because the goody may have
				// been deleted by now; it is restored if so, and its use count is lowered by one.
				var goody = StorageService.Single<global::TreatFighterCalculator.Models.OwnedGoody>(recipeInstance.AppliedGoodyId, true);//get something deleted
				if (goody.IsDeleted)
                    goody.Restore();
				goody.UseCount--;
				goody.Save();
				// Cleared so that the instance, saved as Unstarted below, carries no applied
				// goody.
				recipeInstance.AppliedGoodyId = 0;
			}

            if (recipe.RequiredFighterQuality > Quality.None)
            {
                // The deleted fighter is loaded by the message's id with the include-deleted flag
                // and restored; prestige is then recomputed, as in ExecuteUpdate.
                fighter = StorageService.Single<Fighter>(Message.FighterId, true);
                fighter.Restore();
                TargetPlayer.UpdatePrestige();
            }

            recipeInstance.Save();

            Logger.Log(String.Format("[CookRecipe] Undo cooking {0} {1}", recipeInstance, Message.RecipeId));
        }
    }
}
