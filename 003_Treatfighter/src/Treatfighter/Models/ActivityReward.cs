/*
 * Turns authored reward tables, keyed by Guid in JSON, into stored tables and rewards keyed by
 * integer row ids, and rolls those tables into reward instances. Update finds or creates an
 * ActivityRewardsTable by AuthoredId, deletes its old rewards and has ActivityReward.AddNew
 * resolve each authored Guid to a stored row id. Roll picks one reward by weight, and
 * ApplyToActivity turns it into ActivityRewardInstance objects, expanding a List reward into every
 * reward of the linked table. The authoring helpers map an editor-side IActivityRewardsTable back
 * to the JSON form and either save it to a file or submit it as a command.
 */
using ChimaeraPlatform.Models;
using SQLite;
using SQLiteNetExtensions;
using SQLiteNetExtensions.Attributes;
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using System.Collections;
using ChimaeraPlatform;
using Treatfighter.Activities;
using Treatfighter.Interfaces;
using Treatfighter.Internal;
using ChimaeraPlatform.Storage;
using TreatFighterCalculator.Models;

namespace Treatfighter.Models
{
    /// <summary>
    /// JSON form of one reward entry, where every reference is the target's AuthoredId Guid and
    /// AddNew later resolves it to a stored integer id. The short keys are the file format, so
    /// renaming one stops existing files from filling that member.
    /// </summary>
    public class AuthoredActivityReward
    {
        [JsonProperty("lt")]
        public Guid ListTableId;

        [JsonProperty("t")]
        public RewardType Type { get; set; }

        [JsonProperty("gq")]
        public Quality GeneratedRecipeQuality { get; set; }

        [JsonProperty("cr", NullValueHandling = NullValueHandling.Ignore)]
        public Guid CraftedRecipeId { get; set; }

        [JsonProperty("m")]
        public Guid MoveId { get; set; }

        [JsonProperty("ar")]
        public ArmorType ArmorType { get; set; }
        
        [JsonProperty("an", NullValueHandling = NullValueHandling.Ignore)]
        public Guid AnimationId { get; set; }

        [JsonProperty("c")]
        public Guid CandyType { get; set; }

        [JsonProperty("q")]
        public int Quantity { get; set; }

        /// <summary>
        /// Only relative: Roll compares it against the sum of the weights in the same table.
        /// </summary>
        [JsonProperty("w")]
        public int Weight { get; set; }
    }

    /// <summary>
    /// Stored reward row. TableId is the table this reward belongs to, and ListTableId is the table
    /// a List reward expands into; both reference ActivityRewardsTable.
    /// </summary>
    [Table("ActivityRewards")]
    public class ActivityReward : AutoIncrementedTable
    {
        [ForeignKey(typeof(Animation))]
        public int AnimationId { get; set; }

        [ForeignKey(typeof(Recipe))]
        public int CraftedRecipeId { get; set; }

        [ForeignKey(typeof(Candy))]
        public int CandyType { get; set; }

        [ForeignKey(typeof(FighterMoveBlueprint))]
        public int MoveId { get; set; }

        [ForeignKey(typeof(ActivityRewardsTable))]
        public int TableId { get; set; }

        [ForeignKey(typeof(ActivityRewardsTable))]
        public int ListTableId { get; set; }

        /// <summary>
        /// Each [Ignore] property is a storage lookup by the stored id on every read and is not a
        /// column.
        /// </summary>
        [Ignore] public ActivityRewardsTable ListTable { get => StorageService.Single<ActivityRewardsTable>(ListTableId); }
        public RewardType Type { get; set; }
        public Quality GeneratedRecipeQuality { get; set; }
        public ArmorType ArmorType { get; set; }
        public int Quantity { get; set; }
        public int Weight { get; set; }

        [Ignore] public Animation Animation { get => StorageService.Single<Animation>(AnimationId); }
        [Ignore] public Recipe CraftedRecipe { get => StorageService.Single<Recipe>(CraftedRecipeId); }
        [Ignore] public FighterMoveBlueprint Move { get => StorageService.Single<FighterMoveBlueprint>(MoveId); }
        [Ignore] public Candy Candy { get => StorageService.Single<Candy>(CandyType); }

        /// <summary>
        /// Builds the results of one grant: an empty list for None, the flattened results of every
        /// reward in the linked table for List, and one instance for any other type. The instance
        /// is returned, not inserted here; only the recipe instances for recipe rewards are
        /// inserted.
        /// </summary>
        public List<ActivityRewardInstance> ApplyToActivity(IResolvable activity, ChimaeraPlayer player)
        {
            var rewards = new List<ActivityRewardInstance>();

            if (Type == RewardType.None)
                return rewards;

            var instance = new ActivityRewardInstance();

            instance.RewardId = Id;
            // The activity id goes to the column for its concrete type; any other type, or null,
            // leaves all three unset, as in the parameterless Roll.
            if (activity is TournamentInstance)
                instance.TournamentId = activity.Id;
            else if (activity is ExpeditionInstance)
                instance.ExpeditionId = activity.Id;
            else if (activity is SweetenerInstance)
                instance.SweetenerId = activity.Id;
            if (player != null)
                instance.PlayerId = player.Id;

            // A new recipe is generated at the authored quality on every grant, and an instance of
            // it is stored.
            if (Type == RewardType.GeneratedRecipe)
            {
                var recipe = RecipeGenerator.Generate(GeneratedRecipeQuality);
                var ri = new RecipeInstance() { RecipeId = recipe.Id };
                ri.Insert();
                instance.GeneratedRecipeId = ri.Id;
            }
            // Uses the recipe resolved by AddNew; its instance id also goes into
            // GeneratedRecipeId, so both recipe types are read from the same field.
            if (Type == RewardType.CraftedRecipe)
            {
                var craftedInstance = new RecipeInstance() { RecipeId = CraftedRecipeId };
                craftedInstance.Insert();
                instance.GeneratedRecipeId = craftedInstance.Id;
                ChimaeraPlatform.Logger.Log($"[ApplyToActivity] Created instance {craftedInstance.Id}");
            }
            // A List reward adds no instance of its own: every reward of the linked table is
            // applied, not rolled. If the linked table is missing, the result stays empty.
            if (Type == RewardType.List)
            {
                if (ListTable != null)
                    rewards.AddRange(ListTable.Rewards.SelectMany(r => r.ApplyToActivity(activity, player)));
            }
            else
            {
                // Other types carry only the links set above; RewardId points back to this row for
                // Quantity, ArmorType and the target ids.
                rewards.Add(instance);
            }
            return rewards;
        }

        /// <summary>
        /// Converts one authored reward into a stored row of table tableId and inserts it. A failed
        /// lookup throws only when Type needs that reference, so a Candy reward with an unknown
        /// recipe Guid is still stored with CraftedRecipeId 0.
        /// </summary>
        public static ActivityReward AddNew(int tableId, AuthoredActivityReward areward)
        {
            var candy = StorageService.Single<Candy>(c => c.AuthoredId == areward.CandyType);
            var table = StorageService.Single<ActivityRewardsTable>(ar => ar.AuthoredId == areward.ListTableId);
            var recipe = StorageService.Single<Recipe>(r => r.AuthoredId == areward.CraftedRecipeId);

            var reward = new ActivityReward()
            {
                Type = areward.Type,
                GeneratedRecipeQuality = areward.GeneratedRecipeQuality,
                ArmorType = areward.ArmorType,
                Quantity = areward.Quantity,
                Weight = areward.Weight,
                TableId = tableId,
            };

            if (recipe != null)
                reward.CraftedRecipeId = recipe.Id;
            else if (areward.Type == RewardType.CraftedRecipe)
                throw new Exception($"[UpdateActivityReward] No recipe set/found for Activity reward! {areward.CraftedRecipeId}");

            if (candy != null)
                reward.CandyType = candy.Id;
            else if (areward.Type == RewardType.Candy)
                throw new Exception($"[UpdateActivityReward] No candy set/found for Activity reward! {areward.CandyType}");

            if (table != null)
                reward.ListTableId = table.Id;
            else if (areward.Type == RewardType.List)
            {
                // Loaded only so the error message can name the owning table.
                var rt = StorageService.Single<ActivityRewardsTable>(tableId);
                throw new Exception($"[UpdateActivityReward] No list reward table set/found for Activity reward! {areward.ListTableId} on {rt.Name}");
            }

            var move = StorageService.Single<FighterMoveBlueprint>(m => m.AuthoredId == areward.MoveId);
            if (move != null)
                reward.MoveId = move.Id;
            else if (areward.Type == RewardType.Move)
                throw new Exception($"[UpdateActivityReward] No move set for Activity reward! {areward.MoveId}");

            var animation = StorageService.Single<Animation>(a => a.AuthoredId == areward.AnimationId);
            if (animation != null)
                reward.AnimationId = animation.Id;
            else if (areward.Type == RewardType.Animation)
                throw new Exception($"[UpdateActivityReward] No animation set for Activity reward! {areward.AnimationId}");

            // Checked after the lookups, so a CraftedRecipe reward with an empty recipe id throws
            // whatever the lookup above found.
            if (areward.Type == RewardType.CraftedRecipe && areward.CraftedRecipeId == Guid.Empty)
                throw new Exception($"[UpdateActivityReward] No recipe set for Activity reward!");

            // Reached only when no check threw, so a rejected reward leaves no row behind.
            StorageService.Insert(reward);
            return reward;
        }
    }

    public class AuthoredActivityRewardsTable
    {
        [JsonProperty("Id")]
        public Guid AuthoredId { get; set; }

        [JsonProperty("n")]
        public string Name { get; set; }

        [JsonProperty("r")]
        public List<AuthoredActivityReward> Rewards { get; set; }
    }

    /// <summary>
    /// Rewards link to this row through ActivityReward.TableId, and List rewards link to it through
    /// ListTableId.
    /// </summary>
    [Table("ActvityRewardsTable")]
    public class ActivityRewardsTable : AutoIncrementedTable, IAuthored
    {
        public Guid AuthoredId { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// A storage query on each read with nothing cached, so rewards replaced by Update show up
        /// on the next access.
        /// </summary>
        public IEnumerable<ActivityReward> Rewards => StorageService.Load<ActivityReward>(r => r.TableId == Id);

        /// <summary>
        /// Picks one entry by cumulative weight. For example, weights 3, 5 and 2 give a total of 10
        /// and running sums 3, 8 and 10. The first entry whose running sum is greater than the roll is
        /// applied. Exceptions are logged and an empty list is returned.
        /// </summary>
        public List<ActivityRewardInstance> Roll(IResolvable activity, ChimaeraPlayer player)
        {
            // An exception from the query, the roll or ApplyToActivity is logged, and the caller
            // gets an empty list.
            try
            {
                var rewards = Rewards;
                var weight = rewards.Sum(r => r.Weight);
                var roll = Entropy.Next(weight);

                int weightsSoFar = 0;
                foreach (var r in rewards)
                {
                    weightsSoFar += r.Weight;
                    // With weights 3, 5 and 2 and a roll of 3, the first sum of 3 is not greater
                    // but the second sum of 8 is, so the second reward is applied.
                    if (roll < weightsSoFar)
                    {
                        return r.ApplyToActivity(activity, player);
                    }
                }
                // Reached when no running sum exceeded the roll; the warning after the catch block
                // is logged as well.
                Logger.LogWarning($"[RollLoot] Didn't get any reward for {Name} roll {roll} / {weight}!");
            }
            catch (Exception e)
            {
                Logger.LogException(e);
            }
            Logger.LogWarning($"[RollLoot] Didn't get any reward for " + Name + "!");
            return new List<ActivityRewardInstance>();
        }

        /// <summary>
        /// Same weighted pick with no activity or player and no try block, so exceptions reach the
        /// caller and the instances carry neither activity nor player ids.
        /// </summary>
        public List<ActivityRewardInstance> Roll()
        {
            var rewards = Rewards;
            var weight = rewards.Sum(r => r.Weight);
            var roll = Entropy.Next(weight);

            int weightsSoFar = 0;
            foreach (var r in rewards)
            {
                weightsSoFar += r.Weight;
                if (roll < weightsSoFar)
                {
                    return r.ApplyToActivity(null, null);
                }
            }
            Logger.LogWarning($"[RollLoot] Didn't get any reward for {Name} roll {roll} / {weight}!");
            return new List<ActivityRewardInstance>();
        }
        /// <summary>
        /// Writes the editor-side table to filePath as indented JSON, copying the id fields as
        /// Guids. Errors are logged and not thrown.
        /// </summary>
        public static void CreateAuthoredRewardsTable(IActivityRewardsTable table, string filePath)
        {
            try
            {
                var rewards = new List<AuthoredActivityReward>();
                foreach (var r in table.Rewards)
                {
                    var ar = new AuthoredActivityReward()
                    {
                        Type = r.Type,
                        GeneratedRecipeQuality = r.GeneratedRecipeQuality,
                        CraftedRecipeId = r.CraftedRecipeId,
                        ArmorType = r.ArmorType,
                        CandyType = r.CandyType,
                        ListTableId = r.ListTableId,
                        Quantity = r.Quantity,
                        Weight = r.Weight,
                        MoveId = r.MoveId,
                        AnimationId = r.AnimationId,
                    };
                    rewards.Add(ar);
                }
                var a = new AuthoredActivityRewardsTable()
                {
                    AuthoredId = table.AuthoredId,
                    Name = table.Name,
                    Rewards = rewards,
                };
                string serAnimation = JsonConvert.SerializeObject(a, Formatting.Indented);
                Utilities.DataImporter.SaveResource(serAnimation, filePath);
            }
            catch (Exception e)
            {
                Logger.LogError($"CreateAuthoredRewardsTable: {e}");
            }
        }
        /// <summary>
        /// Builds the same JSON form as CreateAuthoredRewardsTable, but submits it as an
        /// UpdateRewardsTable command instead of writing a file.
        /// </summary>
        public static void UpdateAuthoredRewardsTable(IActivityRewardsTable table)
        {
            Logger.Log("[UpdateAuthoredRewardsTable] Updating activity rewards table! " + table.Name);

            var a = new AuthoredActivityRewardsTable()
            {
                AuthoredId = table.AuthoredId,
                Name = table.Name,
                Rewards = new List<AuthoredActivityReward>(from areward in table.Rewards
                                                           select new AuthoredActivityReward()
                                                           {
                                                               Type = areward.Type,
                                                               GeneratedRecipeQuality = areward.GeneratedRecipeQuality,
                                                               CraftedRecipeId = areward.CraftedRecipeId,
                                                               ArmorType = areward.ArmorType,
                                                               CandyType = areward.CandyType,
                                                               ListTableId = areward.ListTableId,
                                                               Quantity = areward.Quantity,
                                                               Weight = areward.Weight,
                                                               MoveId = areward.MoveId,
                                                               AnimationId = areward.AnimationId,
                                                           })
            };
            
            Command.Submit(Commands.TreatfighterCommand.UpdateRewardsTable, a);
        }

        public static void DeleteAuthoredRewardsTable(Guid tableId)
        {
            Logger.Log($"[DeleteAuthoredRewardsTable] Deleting rewards table! {tableId}");
            // Only the authored Guid is submitted; storage is not touched here.
            Command.Submit(Commands.TreatfighterCommand.DeleteRewardsTable, tableId);
        }

        /// <summary>
        /// Finds the table by AuthoredId or inserts a new one, then replaces its rewards
        /// completely, so they get new row ids on every update. AddNew can throw partway through,
        /// which leaves the rewards before the failing entry inserted and skips the ones after it.
        /// </summary>
        public static ActivityRewardsTable Update(AuthoredActivityRewardsTable atable, int index)
        {
            var table = StorageService.Single<ActivityRewardsTable>(t => t.AuthoredId == atable.AuthoredId);
            if (table == null)
            {
                table = new ActivityRewardsTable()
                {
                    AuthoredId = atable.AuthoredId,
                    Name = atable.Name,
                };
                // The undo log records the addition under index before the row is inserted.
                UndoLog.Added(table, index);
                table.Insert();
            }
            else
            {
                // Save follows the UndoLog.Do call, which receives the new name and the index.
                UndoLog.Do(table, "Name", atable.Name, index);
                table.Save();
                // The table row keeps its id, so List rewards elsewhere whose ListTableId points
                // here still resolve after their targets are replaced.
                StorageService.Load<ActivityReward>(ar => ar.TableId == table.Id).DeleteAll();
            }

            atable.Rewards.ForEach(r => ActivityReward.AddNew(table.Id, r));
            return table;
        }
    }
}
