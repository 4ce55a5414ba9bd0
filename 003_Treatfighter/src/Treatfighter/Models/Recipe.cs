/*
 * Recipe data takes two forms here. CraftedRecipe is a JSON shape that points to other records by
 * authored GUIDs, and Recipe is a stored table row that points to them by integer row ids. The
 * authoring methods copy an IAuthoredRecipe into a CraftedRecipe and then either write it to a
 * file or submit it as a command. Update maps a CraftedRecipe back onto a Recipe row by resolving
 * each GUID against stored Animation, FighterType, move blueprint and Candy rows. Move, candy and
 * armor links live in separate tables keyed by RecipeId. CookCost and RequiredCandy are recomputed
 * on every read.
 */
using ChimaeraPlatform;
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
using Treatfighter.Utilities;
using TreatFighterCalculator.Models;

namespace Treatfighter.Models
{
    /// <summary>
    /// The JSON keys are the short names in the attributes, so renaming one changes the format that
    /// CreateAuthoredRecipe writes. Every reference, including the entries of Moves and the candy
    /// types, is an authored GUID and not a table id.
    /// </summary>
    public class CraftedRecipe
    {
        [JsonProperty("id")]
        public Guid AuthoredId { get; set; }

        [JsonProperty("an")]
        public Guid AnimationId { get; set; }

        [JsonProperty("a")]
        public List<AuthoredArmor> Armor {get; set;}

        [JsonProperty("n")]
        public String Name {get; set;}

        [JsonProperty("d")]
        public Int32 Duration {get; set;}

        [JsonProperty("fn")]
        public String FighterName {get; set;}

        [JsonProperty("f")]
        public Guid FighterType {get; set;}

        [JsonProperty("m")]
        public List<Guid> Moves {get; set;}

        [JsonProperty("q")]
        public Quality Quality {get; set;}

        [JsonProperty("ab")]
        public bool IsAccountBound {get; set;}

        [JsonProperty("rc")]
        public List<CandyAmount> RequiredCandy {get; set;}

        [JsonProperty("r")]
        public Quality RequiredFighterQuality {get; set;}
    }
    
    /// <summary>
    /// Animation and FighterType are linked by their integer row ids, which Update resolves from
    /// the authored GUIDs of a CraftedRecipe.
    /// </summary>
    [Table("Recipies")]
    public class Recipe : AutoIncrementedTable, IRecipe, INamed, IAuthored
    {
        /// <summary>
        /// Update uses this GUID to decide whether a CraftedRecipe matches an existing row or needs
        /// a new one.
        /// </summary>
        public Guid AuthoredId {get; set;}

        [ForeignKey(typeof(Animation))]
        public Int32 AnimationId {get; set;}

        [ForeignKey(typeof(FighterType))]
        public Int32 FighterTypeId {get; set;}

        [NotNull]
        public string Name { get; set; }
        public Quality RequiredFighterQuality { get; set; }
        public string FighterName { get; set; }
        public Quality FighterQuality { get; set; }
        public int Duration { get; set; }
        public CreationType CreationType { get; set; }
        public bool IsAccountBound { get; set; }

        /// <summary>
        /// Each access runs a new storage query and nothing is cached, so every enumeration
        /// reflects the current RecipeMove rows.
        /// </summary>
        public IEnumerable<RecipeMove> Moves {
            get {
                return StorageService.Load<RecipeMove>(m => m.RecipeId == this.Id);
            }
        }

        /// <summary>
        /// The cost comes from configuration on each read, keyed by FighterQuality. Any quality
        /// outside the four listed cases uses the Common cost.
        /// </summary>
        [Ignore]
        public int CookCost {
            get {
                switch(this.FighterQuality) {
                case Quality.Common:
                    return TreatfighterGame.StateInternal.GetConfigurationValue<int>("CommonRecipeCookCost");
                case Quality.Uncommon:
                    return TreatfighterGame.StateInternal.GetConfigurationValue<int>("UncommonRecipeCookCost");
                case Quality.Rare:
                    return TreatfighterGame.StateInternal.GetConfigurationValue<int>("RareRecipeCookCost");
                case Quality.Epic:
                    return TreatfighterGame.StateInternal.GetConfigurationValue<int>("EpicRecipeCookCost");
                default:
                    return TreatfighterGame.StateInternal.GetConfigurationValue<int>("CommonRecipeCookCost");
                }
            }
        }

        /// <summary>
        /// Keys are Candy row ids and values are amounts. Non-authored recipes charge
        /// RequiredCandyPerMove of each move's candy. With a per-move value of 5 and three moves
        /// whose candies are A, A and B, the result is {A: 10, B: 5}. Authored recipes instead sum
        /// their AuthoredRecipeCandy rows, so two rows of the same candy add together. A recipe
        /// with no moves or rows gives an empty dictionary.
        /// </summary>
        public Dictionary<int, int> RequiredCandy {
            get {
                var ret = new Dictionary<int, int> ();
                if(this.CreationType != CreationType.Authored) {
                    var reqPerMove = TreatfighterGame.StateInternal.GetConfigurationValue<int> ("RequiredCandyPerMove");
                    foreach (var move in this.Moves) {
                        var candy = move.Move.CandyId;
                        if (ret.ContainsKey (candy)) {
                            ret [candy] += reqPerMove;
                        } else {
                            ret [candy] = reqPerMove;
                        }
                    }
                }else{
                    var reqCandy = StorageService.Load<AuthoredRecipeCandy>(r => r.RecipeId == this.Id);
                    foreach(var candy in reqCandy){
                        if(!ret.ContainsKey(candy.CandyType))
                            ret.Add(candy.CandyType, candy.Amount);
                        else
                            ret[candy.CandyType] += candy.Amount;
                    }
                }
                return ret;
            }
        }
            
        /// <summary>
        /// Any exception, such as a null RequiredCandy or Armor list reaching Select, is logged and
        /// swallowed, so the caller gets no sign that the file was not written.
        /// </summary>
        public static void CreateAuthoredRecipe(IAuthoredRecipe authoredRecipe, String filePath){
            try{

                CraftedRecipe recipe = new CraftedRecipe() {
                    AuthoredId = authoredRecipe.AuthoredId,
                    Name = authoredRecipe.Name,
                    FighterName = authoredRecipe.FighterName,
                    RequiredCandy = authoredRecipe.RequiredCandy.Select(rc => new CandyAmount(){ candyType = rc.candyType, amount = rc.amount}).ToList(),
                    Duration = authoredRecipe.Duration,
                    FighterType = authoredRecipe.FighterType,
                    Quality = authoredRecipe.Quality,
                    Moves = authoredRecipe.Moves,
                    IsAccountBound = authoredRecipe.IsAccountBound,
                    Armor = authoredRecipe.Armor.Select(a => new AuthoredArmor(){ candyType = a.CandyType, armorType = a.ArmorType }).ToList(),
                    RequiredFighterQuality = authoredRecipe.RequiredFighterQuality,
                    AnimationId = authoredRecipe.AnimationId
                };
                // Indented output is what gets written to filePath through
                // DataImporter.SaveResource.
                String serialized = JsonConvert.SerializeObject(recipe, Formatting.Indented);
                DataImporter.SaveResource(serialized, filePath);
            }catch (Exception e){
                Logger.LogError($"CreateAuthoredRecipe: {e}");
            }
        }

        /// <summary>
        /// Builds the same CraftedRecipe as CreateAuthoredRecipe but submits it as an
        /// UpdateAuthoredRecipe command instead of writing a file. There is no try/catch here, so a
        /// null list throws to the caller. The two mappings are written out separately, so a field
        /// added to one must also be added to the other.
        /// </summary>
        public static void UpdateAuthoredRecipe(IAuthoredRecipe authoredRecipe)
        {
            Logger.Log($"[UpdateAuthoredRecipe] Updating recipes! {authoredRecipe.AuthoredId}");
            CraftedRecipe recipe = new CraftedRecipe()
            {
                AuthoredId = authoredRecipe.AuthoredId,
                Name = authoredRecipe.Name,
                FighterName = authoredRecipe.FighterName,
                RequiredCandy = authoredRecipe.RequiredCandy.Select(rc => new CandyAmount() { candyType = rc.candyType, amount = rc.amount }).ToList(),
                Duration = authoredRecipe.Duration,
                FighterType = authoredRecipe.FighterType,
                Quality = authoredRecipe.Quality,
                Moves = authoredRecipe.Moves,
                IsAccountBound = authoredRecipe.IsAccountBound,
                Armor = authoredRecipe.Armor.Select(a => new AuthoredArmor() { candyType = a.CandyType, armorType = a.ArmorType }).ToList(),
                RequiredFighterQuality = authoredRecipe.RequiredFighterQuality,
                AnimationId = authoredRecipe.AnimationId
            };
            Command.Submit(TreatfighterCommand.UpdateAuthoredRecipe, recipe);
        }

        /// <summary>
        /// Only the GUID is submitted, and nothing is removed from storage in this method.
        /// </summary>
        public static void DeleteAuthoredRecipe(Guid recipeId)
        {
            Logger.Log($"[DeleteAuthoredRecipe] Deleting recipe! {recipeId}");
            Command.Submit(TreatfighterCommand.DeleteAuthoredRecipe, recipeId);
        }

        /// <summary>
        /// The instance stores this recipe's Id, so this recipe needs to be inserted first, while
        /// Id is still unset, for the link to resolve.
        /// </summary>
        public RecipeInstance CreateInstance(String inventoryId)
        {
            RecipeInstance instance = new RecipeInstance()
            {
                InventoryId = inventoryId,
                RecipeId = Id
            };
            instance.Insert();
            return instance;
        }

        /// <summary>
        /// Upserts a Recipe from a CraftedRecipe and records each change with UndoLog under the
        /// given index. The Animation and FighterType GUIDs must match stored rows, otherwise
        /// reading animation.Id or ftype.Id throws a NullReferenceException.
        /// </summary>
        public static void Update(CraftedRecipe auth, int index)
        {
            Recipe recipe = StorageService.Single<Recipe>(r => r.AuthoredId == auth.AuthoredId);
            Animation animation = StorageService.Single<Animation>(a => a.AuthoredId == auth.AnimationId);
            FighterType ftype = StorageService.Single<FighterType>(t => t.AuthoredId == auth.FighterType);
            if (recipe == null)
            {
                recipe = new Recipe()
                {
                    AuthoredId = auth.AuthoredId,
                    Name = auth.Name,
                    FighterName = auth.FighterName,
                    Duration = auth.Duration,
                    FighterQuality = auth.Quality,
                    RequiredFighterQuality = auth.RequiredFighterQuality,
                    FighterTypeId = ftype.Id,
                    CreationType = CreationType.Authored,
                    AnimationId = animation.Id,
                    IsAccountBound = auth.IsAccountBound
                };
                // The addition is logged before Insert runs.
                UndoLog.Added (recipe, index);
                recipe.Insert();
            }else{
                // Each field change goes through UndoLog.Do with the property name and the new
                // value, and enums are passed as ints.
                UndoLog.Do (recipe, "Name", auth.Name, index);
                UndoLog.Do (recipe, "FighterName", auth.FighterName, index);
                UndoLog.Do (recipe, "Duration", auth.Duration, index);
                UndoLog.Do (recipe, "FighterQuality", (int)auth.Quality, index);
                UndoLog.Do (recipe, "RequiredFighterQuality", (int)auth.RequiredFighterQuality, index);
                UndoLog.Do (recipe, "FighterTypeId", ftype.Id, index);
                UndoLog.Do (recipe, "AnimationId", animation.Id, index);
                UndoLog.Do (recipe, "IsAccountBound", auth.IsAccountBound, index);

                // The current links are copied to a list before any deletion runs.
                var emoves = recipe.Moves.ToList();
                (emoves.Where(em => !auth.Moves.Any(m => m == em.Move.AuthoredId))).DeleteAll();
                // Every move link is then removed, and so are the candy and armor rows below. The
                // loops after the branch therefore rebuild the full set from auth instead of
                // merging with what was there.
                recipe.Moves.DeleteAll();
                StorageService.Load<AuthoredRecipeCandy>(arc => arc.RecipeId == recipe.Id).DeleteAll();
                StorageService.Load<AuthoredRecipeArmor>(ar => ar.RecipeId == recipe.Id).DeleteAll();
                recipe.Save();
            }
            // A move GUID with no matching blueprint is skipped without an error. A repeated GUID
            // inserts a repeated RecipeMove row, which RequiredCandy then counts once per row.
            foreach(var authMove in auth.Moves){
                var move = StorageService.Single<FighterMoveBlueprint>(m => m.AuthoredId == authMove);
                if(move != null){
                    StorageService.Insert(new RecipeMove(){
                        RecipeId = recipe.Id,
                        MoveId = move.Id
                    });
                }
            }
            // Candy GUIDs are turned into Candy row ids, and unknown ones are skipped. Repeated
            // entries become separate rows that RequiredCandy sums.
            foreach(var acandy in auth.RequiredCandy){
                var candy = StorageService.Single<Candy>(c => c.AuthoredId == acandy.candyType);
                if(candy != null){
                    StorageService.Insert(new AuthoredRecipeCandy(){
                        RecipeId = recipe.Id,
                        CandyType = candy.Id,
                        Amount = acandy.amount
                    });
                }
            }
            // Armor rows store the Candy row id with the armor type, and entries with an unknown
            // candy GUID are dropped.
            foreach(var armor in auth.Armor){
                var candy = StorageService.Single<Candy>(c => c.AuthoredId == armor.candyType);
                if(candy != null){
                    StorageService.Insert(new AuthoredRecipeArmor(){
                        RecipeId = recipe.Id,
                        CandyType = candy.Id,
                        ArmorType = armor.armorType
                    });
                }
            }
        }
    }
}
