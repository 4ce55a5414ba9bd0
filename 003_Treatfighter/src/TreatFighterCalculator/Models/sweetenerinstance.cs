/*
 * Models one sweetener a player owns as a block-timed activity that raises a fighter's applied
 * sweetness. Cook validates the fighter, the reward choice, ownership, ingredients, crystals and
 * sweetness levels, then submits a cook command. Once the instance is persisted, Resolve saves the
 * fighter's previous level in a breadcrumb, raises it, applies rewards and marks the activity
 * Resolved. Reverse reads that breadcrumb back at the same height, unrolls the recorded rewards
 * and returns the activity to Active. Name, duration, cost and required sweetness are read through
 * the blueprint on each access.
 */
namespace TreatFighterCalculator.Models
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using ChimaeraPlatform;
    using ChimaeraPlatform.Activities;
    using ChimaeraPlatform.Interfaces;
    using ChimaeraPlatform.Models;
    using ChimaeraPlatform.Storage;
    using Newtonsoft.Json;
    using SQLite;
    using SQLiteNetExtensions.Attributes;
    using Treatfighter;
    using Treatfighter.Commands;
    using Treatfighter.Interfaces;
    using Treatfighter.Internal;
    using Treatfighter.Models;

    [Table("SweetenerInstances")]
    public class SweetenerInstance : Activity, ISweetener, INamed, IInventoryItem, IResolvable, IGoodyConsumer
    {
        [ForeignKey(typeof(SweetenerBlueprint))]
        [JsonRequired]
        public int SweetenerId { get; set; }

        [ForeignKey(typeof(TreatfighterPlayerInventory))]
        [JsonRequired]
        public string InventoryId { get; set; }

        [ForeignKey(typeof(Fighter))]
        public int FighterId { get; set; }

        [ForeignKey(typeof(SweetenerRewardChoice))]
        public int RewardChoiceId { get; set; }

        [ForeignKey(typeof(OwnedGoody))]
        public int AppliedGoodyId { get; set; }

        public int ClaimedIndex { get; set; }

        /// <summary>
        /// Only PressureCooker goodies apply to sweeteners; the value is fixed, not stored.
        /// </summary>
        [Ignore]
        public GoodyType ApplicableGoody => GoodyType.PressureCooker;

        [Ignore]
        public OwnedGoody AppliedGoody => StorageService.Single<OwnedGoody>(this.AppliedGoodyId, true);

        /// <summary>
        /// Remaining blocks and the resolve block use this adjusted duration, while the estimate
        /// before activation uses the raw Duration.
        /// </summary>
        [Ignore]
        public int EffectiveDuration => this.GetEffectiveDuration(this.Duration);

        [Ignore]
        public Fighter Fighter => StorageService.Single<Fighter>(this.FighterId);

        /// <summary>
        /// Ready once the activity is active and its effective duration has fully elapsed.
        /// </summary>
        [Ignore]
        public bool IsReadyToResolve => this.State == ActivityState.Active && this.GetRemainingBlocks() <= 0;

        /// <summary>
        /// Reversal is allowed only while the current height equals the computed resolve block.
        /// </summary>
        [Ignore]
        public bool IsReadyToReverse => this.State == ActivityState.Resolved && this.GetResolvedOnBlock() == Chimaera.CurrentBlockHeight;
        
        [Ignore]
        public SweetenerRewardChoice RewardChoice => StorageService.Single<SweetenerRewardChoice>(this.RewardChoiceId);

        [Ignore]
        public SweetenerBlueprint Blueprint => StorageService.Single<SweetenerBlueprint>(this.SweetenerId, true);

        [Ignore]
        public int CookCost => this.Blueprint.CookCost;

        [Ignore]
        public override int Duration => this.Blueprint.Duration;

        [Ignore]
        public override string Name => this.Blueprint.Name;

        [Ignore]
        public Sweetness RequiredSweetness => this.Blueprint.RequiredSweetness;

        [Ignore]
        public IEnumerable<SweetenerRewardChoice> RewardChoices => this.Blueprint.RewardChoices;

        /// <summary>
        /// Builds a string key from state, required sweetness and zero-padded Id. For example,
        /// state 1, sweetness 2 and Id 42 give "2", then "2", then "0000000000000042". Higher
        /// states and sweetness values sort earlier, and the padding keeps Ids in numeric order.
        /// </summary>
        [Ignore]
        public string SortOrder
        {
            get
            {
                var sortOrder = "";
                sortOrder += 3 - (int)this.State;
                sortOrder += 4 - (int)this.RequiredSweetness;
                sortOrder += this.Id.ToString("D16");

                return sortOrder;
            }
        }

        /// <summary>
        /// Without a chosen reward, true if any blueprint choice has its ingredients. With a chosen
        /// reward, true when it needs no candy or when every required type and amount is covered by
        /// a single candy entry of that type.
        /// </summary>
        [Ignore]
        public bool HasIngredients
        {
            get
            {
                var inventory = StorageService.Single<TreatfighterPlayerInventory>(this.InventoryId);
                var candy = inventory.GetCandy();
                
                // A zero id means no reward choice has been made yet.
                if (this.RewardChoice == null || this.RewardChoiceId == 0)
                {
                    var choices = this.RewardChoices.ToList();

                    return choices.Any(c => c.HasIngredients);
                }
                else
                {
                    var ingredients = this.RewardChoice.RequiredCandy.ToList();
                    
                    return ingredients.Count == 0 || ingredients.All(kv => candy.Any(c => c.CandyType == kv.CandyType && c.Amount >= kv.Amount));
                }
            }
        }

        /// <summary>
        /// True as soon as one fighter in the owner's inventory reports IsReadyToSweeten; false for
        /// an inventory with no fighters.
        /// </summary>
        [Ignore]
        public bool AnyFightersReady
        {
            get
            {
                var inventory = StorageService.Single<TreatfighterPlayerInventory>(this.InventoryId);
                var fighters = inventory.GetFighters();

                foreach (var fighter in fighters)
                {
                    if (fighter.IsReadyToSweeten)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        [Ignore]
        public Dictionary<int, int> RequiredCandy => this.RewardChoice?.RequiredCandy?.ToDictionary(c => c.CandyType, c => c.Amount);

        /// <summary>
        /// Each failed check logs a warning and returns, so nothing changes here; the actual cook
        /// is left to the submitted command.
        /// </summary>
        public void Cook(Fighter fighter, SweetenerRewardChoice rewardChoice)
        {
            Logger.Log("Sweetening! " + this.Name + " Fighter: " + fighter?.Name);
            var playersInventory = StorageService.Single<TreatfighterPlayerInventory>(this.InventoryId);

            if (fighter == null)
            {
                Logger.LogWarning("[CookSweetener] A fighter is required!");
                return;
            }

            if (rewardChoice == null)
            {
                Logger.LogWarning("[CookSweetener] A reward choice is required!");
                return;
            }

            // Rejects a choice that is not among this blueprint's choices, compared by Id.
            if (!this.RewardChoices.Any(rc => rc.Id == rewardChoice.Id))
            {
                Logger.LogWarning("[CookSweetener] Invalid reward choice!");
                return;
            }

            if (fighter.InventoryId != this.InventoryId)
            {
                Logger.LogWarning("[CookSweetener] Player doesn't own both fighter and sweetener.");
                return;
            }

            // BlueprintId carries SweetenerId, the blueprint key, alongside this instance's own
            // Id.
            var blob = new CookSweetenerMessage()
            {
                SweetenerId = this.Id,
                FighterId = fighter.Id,
                RewardChoiceId = rewardChoice.Id,
                BlueprintId = this.SweetenerId,
            };

            if (!rewardChoice.HasIngredients)
            {
                Logger.LogWarning("[CookSweetener] Player didn't have enough ingredients.");
                return;
            }

            if (playersInventory.Crystals < this.CookCost)
            {
                Logger.LogWarning("[CookSweetener] Player didn't have enough Crystals.");
                return;
            }

            // The sweetener must be strictly above the fighter's applied level: required 2 against
            // applied 2 is rejected.
            if (this.RequiredSweetness <= fighter.HighestAppliedSweetener)
            {
                Logger.LogWarning("[CookSweetener] Already applied equal or higher sweetener to this fighter.");
                return;
            }

            // It must also not exceed the fighter's own Sweetness: required 3 against Sweetness 2
            // is rejected.
            if (this.RequiredSweetness > fighter.Sweetness)
            {
                Logger.LogWarning("[CookSweetener] Fighter isn't sweet enough.");
                return;
            }

            Command.Submit(TreatfighterCommand.CookSweetener, blob);
        }

        /// <summary>
        /// While active, returns the effective duration minus blocks since StartBlock. For example,
        /// duration 10 started at 100 gives 3 at height 107 and goes negative later. Before
        /// activation it returns the raw Duration, and afterwards it returns 0.
        /// </summary>
        public override int GetRemainingBlocks()
        {
            switch (this.State)
            {
                case ActivityState.Active:
                    var blocksElapsed = Chimaera.CurrentBlockHeight - this.StartBlock;
                    return this.EffectiveDuration - blocksElapsed;
                default:
                    return this.State < ActivityState.Active ? this.Duration : 0;
            }
        }

        /// <summary>
        /// Returns -1 before activation. Otherwise it returns StartBlock plus the effective
        /// duration, at least one block later, so duration 0 at start 100 gives 101.
        /// </summary>
        public override int GetResolvedOnBlock()
        {
            if (this.State < ActivityState.Active)
            {
                return -1;
            }

            return Math.Max(1, this.EffectiveDuration) + this.StartBlock;
        }

        /// <summary>
        /// Only a Resolved sweetener submits a claim, at the lowest priority; in other states this
        /// does nothing.
        /// </summary>
        public void Claim()
        {
            if (this.State == ActivityState.Resolved)
                Command.Submit(TreatfighterCommand.ClaimCookedSweetener, this.Id, CommandPriority.Lowest);
        }

        public void Resolve(TreatfighterGameState state)
        {
            // ApplyRewards receives this Id, and Reverse later finds reward history by it, so an
            // unpersisted instance is refused.
            if (!StorageService.IsPersistent(this))
            {
                Logger.LogError($"[Sweetener] Can't resolve before it is persisted {this.Id} {this.Blueprint.Id}");
                return;
            }

            var fighter = this.Fighter;

            // A fighter already at or above the required level only gets a warning; State is not
            // set, so the activity stays unresolved.
            if (fighter.HighestAppliedSweetener >= this.RequiredSweetness)
            {
                Logger.LogWarning($"Can't apply sweetener to {fighter.Name} because it's already been sweetened above that level.");
            }
            else
            {
                // Saves the fighter's current level with the current height so Reverse at that
                // height can find and restore it.
                var breadcrumb = new PreviousSweetnessBreadcrumb
                {
                    FighterId = fighter.Id,
                    Sweetness = fighter.HighestAppliedSweetener,
                    DeletedHeight = Chimaera.CurrentBlockHeight
                };

                breadcrumb.Insert();

                fighter.HighestAppliedSweetener = this.RequiredSweetness;
                fighter.Status = FighterStatus.Available;
                fighter.Save();

                // Rewards are applied after the fighter is saved; this Id is the key Reverse uses
                // to load the reward history.
                this.RewardChoice.ApplyRewards(this.Fighter, this.Id);

                var player = StorageService.Single<ChimaeraPlayer>(this.InventoryId);

                player.UpdatePrestige();

                this.State = ActivityState.Resolved;
                this.Save();

                Logger.Log($"[CookSweetener] Resolved cooking sweetener {this.Name} on {this.Fighter.Name}.");
            }
        }

        /// <summary>
        /// Undoes Resolve: restores the saved level, sets the fighter back to Cooking and
        /// recomputes prestige. It then unrolls rewards in the opposite of their load order,
        /// deletes them and returns the activity to Active.
        /// </summary>
        public void Reverse(TreatfighterGameState state)
        {
            var rewardHistory = StorageService.Load<ActivityRewardInstance>(r => r.SweetenerId == this.Id);
            var fighter = this.Fighter;
            // The breadcrumb must carry the current height, so this matches only if Resolve ran at
            // this same height.
            var breadcrumb = StorageService.Single<PreviousSweetnessBreadcrumb>(s => s.FighterId == fighter.Id && s.DeletedHeight == Chimaera.CurrentBlockHeight, true);
            
            fighter.HighestAppliedSweetener = breadcrumb.Sweetness;
            fighter.Status = FighterStatus.Cooking;
            fighter.Save();

            var player = StorageService.Single<ChimaeraPlayer>(this.InventoryId);

            player.UpdatePrestige();

            breadcrumb.Destroy();
            rewardHistory.Reverse().ForEach(r => r.Unroll());
            rewardHistory.DestroyAll();

            this.State = ActivityState.Active;
            this.Save();

            Logger.Log($"[CookSweetener] Reversed cooking sweetener {this.Id} on {fighter.Id}");
        }
    }
}
