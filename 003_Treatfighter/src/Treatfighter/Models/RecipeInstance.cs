/*
 * A player-owned copy of a Recipe that runs as a timed activity measured in chain blocks. Most
 * descriptive properties forward to the Recipe row loaded by RecipeId on each access. Cook
 * validates locally and then submits a CookRecipe command. Resolve later creates the fighter, or
 * calls ReverseCooking to refund the cook when treat slots are over-full. Reverse undoes a
 * resolution, and Claim submits a claim for a resolved instance. Timing is derived from State,
 * StartBlock and EffectiveDuration.
 */
using ChimaeraPlatform;
using ChimaeraPlatform.Activities;
using ChimaeraPlatform.Interfaces;
using ChimaeraPlatform.Models;
using ChimaeraPlatform.Storage;
using SQLite;
using SQLiteNetExtensions.Attributes;
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

using Treatfighter.Commands;
using Treatfighter.Interfaces;
using Treatfighter.Internal;
using TreatFighterCalculator.Models;

namespace Treatfighter.Models
{
    [Table("RecipeInstances")]
    public class RecipeInstance : Activity, IRecipe, IInventoryItem, IResolvable, IGoodyConsumer
    {
        [ForeignKey(typeof(TreatfighterPlayerInventory))]
        public String InventoryId { get; set; }

        [ForeignKey(typeof(Recipe))]
        public Int32 RecipeId { get; set; }

        /// <summary>
        /// Zero means no goody is applied, and ReverseCooking checks for that value.
        /// </summary>
        [ForeignKey(typeof(OwnedGoody))]
        public Int32 AppliedGoodyId { get; set; }

        /// <summary>
        /// Set by Resolve and reset to 0 by Reverse.
        /// </summary>
        [ForeignKey(typeof(Fighter))]
        public Int32 CreatedFighterId { get; set; }

        /// <summary>
        /// ReverseCooking restores this fighter when the recipe requires one.
        /// </summary>
        [ForeignKey(typeof(Fighter))]
        public Int32 SacrificedFighterId { get; set; }

        public Int32 ClaimedIndex { get; set; }

        /// <summary>
        /// This property and those below reload their row on every access, so repeated reads cost
        /// repeated queries.
        /// </summary>
        [Ignore]
        public Fighter CreatedFighter
        {
            get { return StorageService.Single<Fighter>(CreatedFighterId); }
        }

        [Ignore]
        public Recipe Recipe
        {
            get { return StorageService.Single<Recipe>(RecipeId); }
        }

        [Ignore]
        public OwnedGoody AppliedGoody
        {
            get { return StorageService.Single<OwnedGoody>(AppliedGoodyId, true); }
        }

        [Ignore]
        public Quality RequiredFighterQuality
        {
            get { return Recipe.RequiredFighterQuality; }
        }

        [Ignore]
        public string FighterName
        {
            get { return Recipe.FighterName; }
        }

        [Ignore]
        public Quality FighterQuality
        {
            get { return Recipe.FighterQuality; }
        }

        [Ignore]
        public override string Name
        {
            get { return Recipe.Name; }
        }

        /// <summary>
        /// Always PressureCooker, whatever the recipe.
        /// </summary>
        [Ignore]
        public GoodyType ApplicableGoody
        {
            get
            {
                return GoodyType.PressureCooker;
            }
        }

        /// <summary>
        /// EffectiveDuration is what the in-progress timing uses, while GetRemainingBlocks reports
        /// the raw Duration before the activity starts.
        /// </summary>
        [Ignore]
        public int EffectiveDuration
        {
            get { return this.GetEffectiveDuration(this.Duration); }
        }

        [Ignore]
        public override int Duration
        {
            get { return Recipe.Duration; }
        }

        [Ignore]
        public IEnumerable<RecipeMove> Moves
        {
            get
            {
                return Recipe.Moves;
            }
        }

        [Ignore]
        public Dictionary<int, int> RequiredCandy
        {
            get
            {
                return Recipe.RequiredCandy;
            }
        }

        /// <summary>
        /// Ready once in progress and the remaining blocks reach zero or fall below it.
        /// </summary>
        [Ignore]
        public bool IsReadyToResolve
        {
            get { return this.State == ActivityState.InProgress && !(GetRemainingBlocks() > 0); }
        }

        /// <summary>
        /// A resolution can only be reversed during the very block it resolved on.
        /// </summary>
        [Ignore]
        public bool IsReadyToReverse
        {
            get { return this.State == ActivityState.Resolved && this.GetResolvedOnBlock() == Chimaera.CurrentBlockHeight; }
        }

        [Ignore]
        public int CookCost
        {
            get
            {
                return Recipe.CookCost;
            }
        }

        /// <summary>
        /// The key is built from digits so that ascending string order puts higher states first,
        /// then instances whose ingredients are on hand, then higher qualities, then lower Ids. For
        /// a state value of 2, ingredients present, a quality value of 1 and an Id of 42, the key
        /// is "1" + "0" + "3" + "0000000000000042".
        /// </summary>
        [Ignore]
        public string SortOrder
        {
            get
            {
                var sortOrder = "";
                sortOrder += 3 - (int)this.State;
                if(this.HasIngredients)
                    sortOrder += "0";
                else
                    sortOrder += "1";
                sortOrder += 4 - (int)this.FighterQuality;
                sortOrder += this.Id.ToString("D16");
                return sortOrder;
            }
        }

        /// <summary>
        /// The result is cached for the life of the object and never recomputed, so later inventory
        /// changes are not reflected. It is also kept out of JSON.
        /// </summary>
        [JsonIgnore]
        private bool? hasIngredients;
        [Ignore, JsonIgnore]

        public bool HasIngredients {
            get {
                if (hasIngredients == null) {
                    var inv = StorageService.Single<TreatfighterPlayerInventory> (this.InventoryId);
                    var candy = inv.GetCandy ();
                    var ingredients = Recipe.RequiredCandy;
                    // Every required candy type needs an inventory entry holding at least that
                    // amount. An empty requirement yields true.
                    hasIngredients = ingredients.All (kv => candy.Any (c => c.CandyType == kv.Key && c.Amount >= kv.Value));
                }
                return hasIngredients.Value;
            }
        }


        /// <summary>
        /// The fighter is optional. Each failed check logs a warning and returns without submitting
        /// anything. The message carries this instance's Id as RecipeId and the recipe row id as
        /// BlueprintId.
        /// </summary>
        public void Cook(Fighter fighter)
        {
            CookRecipeMessage ccm = new CookRecipeMessage()
            {
                RecipeId = Id,
                BlueprintId = this.RecipeId
            };
            if (fighter != null) {
                Logger.Log ("Cooking! " + Name + " Fighter: " + fighter.Name);
                ccm.FighterId = fighter.Id;
            }
            var playerInv = StorageService.Single<TreatfighterPlayerInventory> (this.InventoryId);
            if (fighter != null && fighter.InventoryId != this.InventoryId) {
                Logger.LogWarning("[CookRecipe] Player doesn't own both fighter and recipe.");
                return;
            }
            if (!HasIngredients) {
                Logger.LogWarning("[CookRecipe] Player didn't have enough ingredients.");
                return;
            }
            if(playerInv.Crystals < CookCost){
                Logger.LogWarning("[CookRecipe] Player didn't have enough Crystals.");
                return;
            }
            // With no fighter, the recipe must require no fighter quality.
            if (fighter == null && Recipe.RequiredFighterQuality > Quality.None) {
                Logger.LogWarning("[CookRecipe] A fighter is required!");
                return;
            }
            // Quality values are compared by their enum order.
            if(fighter != null && Recipe.RequiredFighterQuality > fighter.Quality)
            {
                Logger.LogWarning("[CookRecipe] Fighter isn't the required quality.");
                return;
            }

            // Passing the checks only submits the command, and no inventory values are changed
            // here.
            Command.Submit(TreatfighterCommand.CookRecipe, ccm);
        }

        /// <summary>
        /// Player and inventory are both loaded with InventoryId as the key. The order is to create
        /// the fighter, record its id, update prestige, mark the instance Resolved and then save.
        /// </summary>
        public void Resolve(TreatfighterGameState state)
        {
            if (!StorageService.IsPersistent(this))
            {
                Logger.LogError($"[Recipe] Can't resolve before it is persisted {Id} BP: {RecipeId}");
                return;
            }
            TreatfighterPlayerInventory playerInv = StorageService.Single<TreatfighterPlayerInventory>(this.InventoryId);
            ChimaeraPlayer player = StorageService.Single<ChimaeraPlayer>(this.InventoryId);
            // A negative slot count means the player holds more fighters than allowed, so the cook
            // is undone instead of creating another fighter.
            if(playerInv.AvailableTreatSlots < 0)
            {
                Logger.LogWarning($"[Recipe.Resolve] {player.Id} had too many fighters when cooking {this.Id}. Reverting.");
                ReverseCooking(player, playerInv);
                return;
            }
            Fighter fighter = Fighter.CreateFromRecipeInstance(this, false);
            this.CreatedFighterId = fighter.Id;
            Logger.Log($"[ResolveCookRecipe] Created fighter: {fighter}");
            player.UpdatePrestige();
            this.State = ActivityState.Resolved;
            this.Save();
            Logger.Log($"[Recipe.Resolve] Recipe Cooking Complete");
        }

        /// <summary>
        /// The state reset is saved first. The refund then uses the current CookCost and
        /// RequiredCandy, so changed configuration or recipe rows change the amounts returned.
        /// </summary>
        public void ReverseCooking(ChimaeraPlayer player, TreatfighterPlayerInventory inventory)
        {
            this.State = ActivityState.None;
            this.StartBlock = 0;
            this.Save();
            Recipe recipe = this.Recipe;
            player.AwardCrystals(this.CookCost);
            recipe.RequiredCandy.ForEach(kv => inventory.GrantCandy(kv.Key, kv.Value));
            
            // The goody's use is given back, and it is restored first if it was flagged as
            // deleted.
            if(this.AppliedGoodyId != 0)
            {
                OwnedGoody goody = StorageService.Single<OwnedGoody>(this.AppliedGoodyId, true);
                if(goody.IsDeleted)
                    goody.Restore();
                goody.UseCount -= 1;
                goody.Save();
                this.AppliedGoodyId = 0;
            }
            // A recipe with a required fighter quality has its sacrificed fighter restored.
            if(this.RequiredFighterQuality > 0)
            {
                Fighter fighter = StorageService.Single<Fighter>(this.SacrificedFighterId, true);
                fighter.Restore();
            }
        }

        /// <summary>
        /// Destroys the created fighter together with its moves, armor and animations, then sets
        /// State back to InProgress so the instance can resolve again. IsReadyToReverse limits when
        /// this applies.
        /// </summary>
        public void Reverse(TreatfighterGameState state)
        {
            Fighter fighter = this.CreatedFighter;
            fighter.Moves.DestroyAll();
            fighter.Armor.DestroyAll();
            fighter.Animations.DestroyAll();
            fighter.Destroy();
            this.State = ActivityState.InProgress;

            this.CreatedFighterId = 0;
            this.Save();
            Logger.Log(String.Format("[RecipeInstance.Reverse] Reversed resolution of {0}.", this.Id));
            return;
       }

        public void Claim()
        {
            if (State == ActivityState.Resolved) {
                // Only resolved instances submit the claim, and they do so at the lowest priority.
                Command.Submit(TreatfighterCommand.ClaimCookedRecipe, this.Id, CommandPriority.Lowest);
            }
        }

        /// <summary>
        /// Not-started states report the raw Duration. For an instance in progress with an
        /// effective duration of 10, a StartBlock of 100 and a height of 104, the result is 10 - 4
        /// = 6, and it turns negative after the end. Any other state returns 0.
        /// </summary>
        public override int GetRemainingBlocks(){
            switch (State) {
                case ActivityState.None:
                case ActivityState.Started:
                    return this.Duration;
                case ActivityState.InProgress:
                    var elapsedBlocks = (Int32)Chimaera.CurrentBlockHeight - this.StartBlock;
                    return this.EffectiveDuration - elapsedBlocks;
            }
            return 0;
        }

        /// <summary>
        /// Not-started states return -1. Otherwise the result is StartBlock plus at least 1, so an
        /// effective duration of 0 with a StartBlock of 100 resolves on block 101.
        /// </summary>
        public override int GetResolvedOnBlock(){
            switch (State) {
                case ActivityState.None:
                case ActivityState.Started:
                    return -1;
            }
            return Math.Max (1, this.EffectiveDuration) + (Int32)this.StartBlock;
        }

    }
}
