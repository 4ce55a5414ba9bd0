/*
 * Stores a player's fighter as a database row and builds it from a recipe. CreateFromRecipe sets
 * the starting rating and sweetness from the recipe's quality, inserts the fighter, then inserts
 * its move instances, armor pieces and one animation row, all keyed by the new fighter's Id.
 * Properties marked Ignore are not columns, and each read runs a fresh storage query, so a caller
 * that reuses a value should keep it in a local. Listing, deconstructing and claiming change no
 * rows here but submit commands, and Status decides which activity row Activity,
 * ActivityBlocksRemain and ExchangeListing look up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ChimaeraPlatform;
using ChimaeraPlatform.Activities;
using ChimaeraPlatform.Models;
using ChimaeraPlatform.Storage;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;
using Treatfighter.Activities;
using Treatfighter.Commands;
using Treatfighter.Internal;
using TreatFighterCalculator.Models;

namespace Treatfighter.Models
{
    [Table("Fighters")]
    public class Fighter : AutoIncrementedTable, IFighter, IInventoryItem
    {
        //General
        [ForeignKey(typeof(TreatfighterPlayerInventory))]
        [JsonProperty("iid")]
        public string InventoryId { get; set; }


        [ForeignKey(typeof(Recipe))]
        [JsonProperty("rid")]
        public int RecipeId { get; set; }

        [JsonProperty("t")]
        [ForeignKey(typeof(FighterType))]
        public int FighterTypeId { get; set; }

        [JsonProperty("q")]
        public Quality Quality { get; set; }

        [JsonProperty("r")]
        public int Rating { get; set; }

        [JsonProperty("s")]
        public Sweetness Sweetness { get; set; }

        [JsonProperty("tid")]
        [ForeignKey(typeof(TournamentInstance))]
        public int TournamentInstanceId { get; set; }

        // Active Activity
        [JsonIgnore]
        public FighterStatus Status { get; set; }

        // Calculation Data
        public Sweetness HighestAppliedSweetener { get; set; }

        /// <summary>
        /// These counters and HighestAppliedSweetener have no JsonProperty, so Newtonsoft
        /// serializes them under their own property names.
        /// </summary>
        public int TotalMatches { get; set; }

        public int MatchesWon { get; set; }

        public int MatchesLost { get; set; }

        /// <summary>
        /// Reads Recipe, which is itself a storage lookup, so each access to Name queries storage.
        /// </summary>
        [Ignore]
        public string Name => this.Recipe.FighterName;

        [Ignore]
        public IEnumerable<FighterAnimation> Animations => StorageService.Load<FighterAnimation>(a => a.FighterId == Id);

        [Ignore]
        public IEnumerable<ArmorPiece> Armor => StorageService.Load<ArmorPiece>(a => a.FighterId == Id);

        //Live Data
        [Ignore]
        public TreatfighterPlayerInventory Inventory => StorageService.Single<TreatfighterPlayerInventory>(InventoryId);

        //Recipe and Move configuration
        [Ignore]
        public IEnumerable<MoveInstance> Moves => StorageService.Load<MoveInstance>(m => m.FighterId == Id);

        [Ignore]
        public Recipe Recipe => StorageService.Single<Recipe>(RecipeId, true);

        /// <summary>
        /// Comes from the recipe rather than being stored on the fighter, so it changes if the
        /// recipe row changes.
        /// </summary>
        [Ignore]
        public bool IsAccountBound => Recipe.IsAccountBound;
        
        [Ignore]
        public Deconstruction Deconstruction => StorageService.Single<Deconstruction>(d => d.FighterId == Id);

        //Complex Queries
        [Ignore]
        public Activity Activity
        {
            get
            {
                // A tournament is found by the fighter's own TournamentInstanceId, while every
                // other activity is found by a row whose FighterId matches; a status with no case
                // gives null.
                switch (this.Status)
                {
                    case FighterStatus.Expedition:
                        return StorageService.Single<ExpeditionInstance>(e => e.FighterId == this.Id);
                    case FighterStatus.Tournament:
                        return StorageService.Single<TournamentInstance>(TournamentInstanceId);
                    case FighterStatus.Cooking:
                        return StorageService.Single<SweetenerInstance>(s => s.FighterId == this.Id);
                    case FighterStatus.Deconstructing:
                        return StorageService.Single<Deconstruction>(d => d.FighterId == this.Id);
                }

                return null;
            }
        }

        [Ignore]
        public int ActivityBlocksRemain
        {
            get
            {
                // Each case gives 0 when no matching row exists, and a status with no case also
                // gives 0, so 0 does not tell a finished activity apart from having none.
                switch (this.Status)
                {
                    case FighterStatus.Expedition:
                        var expedition = StorageService.Single<ExpeditionInstance>(e => e.FighterId == this.Id);
                        return expedition?.GetRemainingBlocks() ?? 0;
                    case FighterStatus.Tournament:
                        var tournament = StorageService.Single<TournamentInstance>(TournamentInstanceId);
                        return tournament?.RemainingBlocks ?? 0;
                    case FighterStatus.Cooking:
                        var sweetener = StorageService.Single<SweetenerInstance>(s => s.FighterId == this.Id);
                        return sweetener?.GetRemainingBlocks() ?? 0;
                    case FighterStatus.Deconstructing:
                        var deconstruction = StorageService.Single<Deconstruction>(d => d.FighterId == this.Id);
                        return deconstruction?.GetRemainingBlocks() ?? 0;
                }

                return 0;
            }
        }

        [Ignore]
        public FighterForSale ExchangeListing
        {
            get
            {
                // A listing row is returned only while Status is Exchange, even if a
                // FighterForSale row for this fighter still exists.
                if (this.Status != FighterStatus.Exchange)
                    return null;

                return StorageService.Single<FighterForSale>(f => f.FighterId == this.Id);
            }
        }

        [Ignore]
        public bool IsReadyToSweeten
        {
            // True only when the numeric Sweetness value is above 1 and Sweetness has passed the
            // last applied sweetener. A new fighter starts with both equal, so this stays false
            // until UpdateSweetness raises Sweetness.
            get { return (int) this.Sweetness > 1 && HighestAppliedSweetener < this.Sweetness; }
        }


        //Functionality
        public Sweetness UpdateSweetness()
        {
            // A rating of 2000 or more goes straight to Super_Sweet, and Save runs only when the
            // value actually changes.
            if (this.Rating >= 2000)
            {
                if (Sweetness != Sweetness.Super_Sweet)
                {
                    Sweetness = Sweetness.Super_Sweet;
                    this.Save();
                }

                return Sweetness;
            }
            else
            {
                // Threshold for moving past the current step: with a Sweetness value of 3 it is
                // 1300, so a rating of 1299 keeps the step. Any rating at or above it yields at
                // least one step up, and 1520 from step 3 jumps to 6.
                var maxRatingSweetness = ((int) Sweetness * 100) + 1000;
                if (this.Rating >= maxRatingSweetness)
                {
                    // Sets the step from the rating and never lowers it. Rating 1450 gives (1450 -
                    // 1000) / 100 = 4 with integer division, which drops the remainder, then + 1
                    // = 5.
                    this.Sweetness = (Sweetness) (((this.Rating - 1000) / 100) + 1);
                    // Save runs only when the threshold was reached, so a call that changes
                    // nothing writes nothing.
                    this.Save();
                }

                return Sweetness;
            }
        }

        public static Fighter CreateFromRecipeInstance(RecipeInstance recipeInstance, bool assignToPlayer = true)
        {
            // With assignToPlayer false the fighter gets an empty InventoryId, so no player
            // inventory owns it.
            var fighter = Fighter.CreateFromRecipe(recipeInstance.Recipe,
                assignToPlayer ? recipeInstance.InventoryId : "");
            return fighter;
        }

        public static Fighter CreateFromRecipe(Recipe recipe, string inventoryId)
        {
            // Starting rating by quality: Uncommon 1100, Rare 1200, Epic 1300, and any other
            // quality 1000.
            Func<Quality, int> initialRating = q => q == Quality.Uncommon ? 1100 :
                q == Quality.Rare ? 1200 :
                q == Quality.Epic ? 1300 :
                1000;

            // HighestAppliedSweetener is set from this same mapping as Sweetness, which keeps
            // IsReadyToSweeten false for a fresh fighter.
            Func<Quality, Sweetness> initialSweetness = q => q == Quality.Uncommon ? Sweetness.Bittersweet :
                q == Quality.Rare ? Sweetness.Semi_Sweet :
                q == Quality.Epic ? Sweetness.Sweet_and_Sour :
                Sweetness.Not_Too_Sweet;

            var fighter = new Fighter
            {
                InventoryId = inventoryId,
                RecipeId = recipe.Id,
                FighterTypeId = recipe.FighterTypeId,
                Quality = recipe.FighterQuality,
                Rating = initialRating(recipe.FighterQuality),
                Sweetness = initialSweetness(recipe.FighterQuality),
                HighestAppliedSweetener = initialSweetness(recipe.FighterQuality)
            };

            // The fighter is inserted before any child row because every row below copies
            // fighter.Id.
            fighter.Insert();

            // One MoveInstance is written per recipe move, linking the move to this fighter.
            recipe.Moves.Select(m => new MoveInstance {FighterId = fighter.Id, MoveId = m.MoveId}).InsertAll();

            // Add Fighter Cosmetic Info
            if (recipe.CreationType != CreationType.Authored)
            {
                //Armor
                var armor = GenerateArmor(recipe.Moves, fighter).InsertAll();
                
                //Animation
                var randomAnimation = GetAnimation(recipe.FighterQuality);
                // Recipes that are not Authored get armor from GenerateArmor and an animation
                // chosen at random among animations of the recipe's quality.
                var fa = new FighterAnimation()
                {
                    FighterId = fighter.Id,
                    AnimationId = randomAnimation.Id
                };
                StorageService.Insert(fa);
            }
            else
            {
                //Armor
                var authoredArmor = StorageService.Load<AuthoredRecipeArmor>(r => r.RecipeId == recipe.Id).ToList();
                // Authored recipes copy their stored armor list one to one and use the recipe's
                // own AnimationId, so nothing in this branch is random.
                var armorPieces = authoredArmor.Select(a => new ArmorPiece
                {
                    FighterId = fighter.Id,
                    ArmorType = a.ArmorType,
                    Candy = a.CandyType
                });
                armorPieces.InsertAll();

                //Animation
                var fa = new FighterAnimation
                {
                    FighterId = fighter.Id,
                    AnimationId = recipe.AnimationId
                };
                StorageService.Insert(fa);
            }

            Logger.Log($"[Fighter] Created fighter from recipe. Recipe: {recipe.Id}, Fighter: {fighter.Id}");
            return fighter;
        }

        public void ListForSale(int price, int duration)
        {
            // Only the current player may list, checked by comparing their name with the fighter's
            // InventoryId. Each failed check logs a warning and returns without submitting
            // anything.
            if (TreatfighterGame.StateInternal.CurrentPlayerName != InventoryId)
            {
                Logger.LogWarning("[Fighter] You can't list this for sale, it's not yours!");
                return;
            }

            // Duration counts days and must lie from 1 to 14 inclusive.
            if (duration < 1 || duration > 14)
            {
                Logger.LogWarning($"[ListFighterForSale] Invalid duration {duration}!");
                return;
            }

            // The player needs at least 10 crystals to list, though none are deducted here.
            if (TreatfighterGame.StateInternal.CurrentPlayerInventory.Crystals < 10)
            {
                Logger.LogWarning("[ListFighterForSale] Player doesn't have enough crystals!");
                return;
            }

            // Expiration counts from the current block time, not the local clock: a duration of 7
            // gives block time plus seven days.
            var expiration = TreatfighterGame.StateInternal.CurrentBlockTimeUtc + System.TimeSpan.FromDays(duration);
            var fighterForSale = new FighterForSale()
            {
                FighterId = this.Id,
                Expiration = expiration,
                Price = price
            };
            // The listing is only submitted as a command; no FighterForSale row is written and
            // Status is left unchanged here.
            Command.Submit(TreatfighterCommand.ListFighterForSale, fighterForSale);
            Logger.Log("[ListFighterForSale] Listing " + Name + " for sale!");
        }

        public void Deconstruct()
        {
            // Submits the fighter's Id with no check of its current Status.
            Command.Submit(TreatfighterCommand.DeconstructFighter, this.Id);
        }

        public void ClaimDeconstruction()
        {
            var d = StorageService.Single<Deconstruction>(dec => dec.FighterId == Id);
            if (d == null)
            {
                Logger.LogWarning($"[ClaimDeconstruction] Fighter {this} isn't Deconstructed.");
                return;
            }

            // The command takes the Deconstruction row's Id, not the fighter's Id.
            Command.Submit(TreatfighterCommand.ClaimDeconstructedFighter, d.Id);
        }

        public IEnumerable<MatchResult> GetMatchResults()
        {
            // Loads every MatchResult row and filters to this fighter's Id; the filter runs lazily
            // when the result is enumerated.
            var results = StorageService.Load<MatchResult>();
            return results.Where(r => r.FighterId == this.Id);
        }

        //Admin scripts
        public static void AdminGrantToPlayer(string accountId, System.Guid recipeId)
        {
            // The grant is addressed by account id and recipe Guid and carried out through a
            // submitted command.
            var message = new GrantFighterMessage
            {
                AccountId = accountId,
                RecipeId = recipeId
            };

            Command.Submit(TreatfighterCommand.GrantFighter, message);
        }

        private static List<ArmorPiece> GenerateArmor(IEnumerable<RecipeMove> moves, Fighter fighter)
        {
            var list = new List<ArmorPiece>();
            // Only its keys are read, to track which slots are taken.
            var chosenArmor = new Dictionary<ArmorType, int>();
            // Each move draws one random slot from its move type's list, and the first move to
            // draw a slot keeps it. Two Heavy moves that both draw Head produce a single Head
            // piece with the first move's candy, so a fighter can have fewer pieces than moves.
            foreach (var recipeMove in moves)
            {
                var armorSlot = ArmorSlotsDict(recipeMove.Move.MoveType).GetRandomElement();
                if (!chosenArmor.ContainsKey(armorSlot))
                {
                    chosenArmor.Add(armorSlot, recipeMove.Move.CandyId);
                    list.Add(new ArmorPiece
                    {
                        ArmorType = armorSlot,
                        Candy = recipeMove.Move.CandyId,
                        FighterId = fighter.Id
                    });
                }
            }

            return list;
        }
        
        private static Animation GetAnimation(Quality quality)
        {
            // Picks one animation at random among those of the given quality.
            var animations = StorageService.Load<Animation>(an => an.Quality == quality);
            return animations.GetRandomElement();
        }

        private static List<ArmorType> ArmorSlotsDict(MoveType moveType)
        {
            var list = new List<ArmorType>();
            // Each move type maps to its own body slots with no overlap, so moves of different
            // types never compete for a slot; a type with no case gives an empty list.
            switch (moveType)
            {
                case MoveType.Heavy:
                    list.Add(ArmorType.Head);
                    list.Add(ArmorType.RightShoulder);
                    list.Add(ArmorType.LeftShoulder);
                    break;
                case MoveType.Speedy:
                    list.Add(ArmorType.UpperRightArm);
                    list.Add(ArmorType.LowerRightArm);
                    list.Add(ArmorType.UpperLeftArm);
                    list.Add(ArmorType.LowerLeftArm);
                    break;
                case MoveType.Tricky:
                    list.Add(ArmorType.RightHand);
                    list.Add(ArmorType.Torso);
                    list.Add(ArmorType.LeftHand);
                    break;
                case MoveType.Distance:
                    list.Add(ArmorType.Waist);
                    list.Add(ArmorType.UpperRightLeg);
                    list.Add(ArmorType.UpperLeftLeg);
                    break;
                case MoveType.Blocking:
                    list.Add(ArmorType.LowerRightLeg);
                    list.Add(ArmorType.RightFoot);
                    list.Add(ArmorType.LeftFoot);
                    break;
            }

            return list;
        }
    }
}
