/*
 * Lets a player with the Master role create a fighter from a recipe in another account's
 * inventory, and take that grant back in the same block. Validate checks the role, resolves the
 * recipe by its AuthoredId, finds the target inventory and requires a free treat slot, caching
 * recipe and inventory. ExecuteUpdate builds the fighter, records a GrantedFighterBreadcrumb and
 * recomputes the recipient's prestige. ExecuteUndo looks up that breadcrumb by the same keys,
 * destroys the fighter and the breadcrumb, and recomputes prestige again. All three steps derive
 * the inventory id the same way, so they agree on the account.
 */
namespace Treatfighter.Internal
{
    using System;
    using Newtonsoft.Json;
    using ChimaeraPlatform;
    using ChimaeraPlatform.Models;
    using ChimaeraPlatform.Storage;
    using Treatfighter.Commands;
    using Treatfighter.Models;

    /// <summary>
    /// Short JSON keys keep the payload small; "rid" is marked JsonRequired, so Newtonsoft rejects
    /// a message without it during deserialization.
    /// </summary>
    public struct GrantFighterMessage
    {
        [JsonProperty("rid"), JsonRequired]
        public Guid RecipeId { get; set; }

        [JsonProperty("aid")]
        public string AccountId { get; set; }

        [JsonProperty("ab")]
        public bool IsAccountBound { get; set; }
    }

    [CommandHandler(TreatfighterCommand.GrantFighter)]
    internal class GrantFighter : BaseCommandHandler<GrantFighterMessage>
    {
        private Recipe recipe;
        private TreatfighterPlayerInventory targetInventory;

        public override bool Validate()
        {
            string name = "Grant Fighter";
            string message = "Could not validate command.";
            // Account ids are normalized to the "p/" form: "abc" becomes "p/abc", while "p/abc" is
            // kept as is.
            string inventoryId = this.Message.AccountId;
            if(!this.Message.AccountId.StartsWith("p/"))
                inventoryId = $"p/{this.Message.AccountId}";

            // Switching on a bool, the default branch handles false, so only a player with the
            // Master role gets past this point.
            switch (this.TargetPlayer.HasRole(PlayerRoles.Master))
            {
                default:
                    message = $"{this.TargetPlayer.Id} doesn't have proper priviledges.";
                    this.SendCommandError(name, message);
                    Logger.LogWarning($"[{name}] {message}");
                    return false;

                case true:
                    // The message carries the recipe's AuthoredId, not its storage Id; the
                    // breadcrumb later stores the storage Id.
                    this.recipe = StorageService.Single<Recipe>(r => r.AuthoredId == this.Message.RecipeId, includeDeleted: true);
                    if (this.recipe == null)
                    {
                        message = $"Recipe {this.Message.RecipeId} doesn't exist.";
                        this.SendCommandError(name, message);
                        Logger.LogWarning($"[{name}] {message}");
                        return false;
                    }

                    this.targetInventory = StorageService.Single<TreatfighterPlayerInventory>(inventoryId, includeDeleted: true);
                    if (this.targetInventory == null)
                    {
                        message = $"Player {inventoryId} doesn't exist.";
                        this.SendCommandError(name, message);
                        Logger.LogWarning($"[{name}] {message}");
                        return false;
                    }

                    // A grant adds exactly one fighter, so the inventory needs at least one open
                    // treat slot.
                    var slotsNeeded = 1;
                    if (this.targetInventory.AvailableTreatSlots < slotsNeeded)
                    {
                        message = $"Player {targetInventory.Id} doesn't have enough roster slots left.";
                        this.SendCommandError(name, message);
                        Logger.LogWarning($"[{name}] {message}");
                        return false;
                    }

                    return true;
            }
        }

        /// <summary>
        /// Nothing happens while pending; the fighter is created only in ExecuteUpdate.
        /// </summary>
        public override void ExecutePending()
        {
        }

        public override void ExecuteUpdate()
        {
            string inventoryId = this.Message.AccountId;
            if (!this.Message.AccountId.StartsWith("p/"))
                inventoryId = $"p/{this.Message.AccountId}";

            // Uses the recipe cached by Validate, so Validate must have run on this instance.
            var fighter = Fighter.CreateFromRecipe(this.recipe, inventoryId);
            new GrantedFighterBreadcrumb
            {
                RecipeId = this.recipe.Id,
                FighterId = fighter.Id,
                InventoryId = inventoryId,
                Index = this.Index,
                DeletedHeight = Chimaera.CurrentBlockHeight,
            }.Insert();

            // The ChimaeraPlayer is loaded by the normalized inventory id, so prestige is
            // recomputed for the recipient, not the granting master.
            StorageService.Single<ChimaeraPlayer>(
                inventoryId, includeDeleted: true)
                .UpdatePrestige();

            Logger.Log($"[GrantFighter] Granted fighter {fighter.Id} to {this.TargetPlayer.Id}");
        }

        public override void ExecuteUndo()
        {
            string name = "Grant Fighter";
            string message = "Could not validate command.";
            string inventoryId = this.Message.AccountId;
            if(!this.Message.AccountId.StartsWith("p/"))
                inventoryId = $"p/{this.Message.AccountId}";

            // Undo resolves the recipe again from the message rather than reading the cached
            // field.
            this.recipe = StorageService.Single<Recipe>(r => r.AuthoredId == this.Message.RecipeId, includeDeleted: true);
            if (this.recipe == null)
            {
                message = $"Recipe {this.Message.RecipeId} doesn't exist.";
                this.SendCommandError(name, message);
                Logger.LogWarning($"[{name}] {message}");
                return;
            }

            var breadcrumb = StorageService.Single<GrantedFighterBreadcrumb>(
                c => c.RecipeId == this.recipe.Id &&
                c.InventoryId == inventoryId &&
                c.DeletedHeight == Chimaera.CurrentBlockHeight &&
                c.Index == this.Index, includeDeleted: true);
            if (breadcrumb == null)
            {
                message = $"Breadcrumb for {this.Message.RecipeId} doesn't exist.";
                this.SendCommandError(name, message);
                Logger.LogWarning($"[{name}] {message}");
                return;
            }
            
            // The fighter is reached through the breadcrumb, so it is destroyed before the
            // breadcrumb itself.
            breadcrumb.Fighter.Destroy();
            breadcrumb.Destroy();

            StorageService.Single<ChimaeraPlayer>(
                inventoryId, includeDeleted: true)
                .UpdatePrestige();

            Logger.Log($"[GrantFighter] Undo grant {recipe} {this.Message.RecipeId}");
        }
    }
}
