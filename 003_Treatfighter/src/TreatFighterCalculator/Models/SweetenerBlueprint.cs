/*
 * Models a sweetener in two shapes. The authored JSON classes refer to reward tables and candy by
 * GUID. The storage rows are blueprints, reward choices and SweetenerCandy entries, and they refer
 * to each other by integer Id. The static helpers either write the authored form to a file, submit
 * update or delete commands, or apply an authored sweetener to storage in Update. Update turns the
 * GUIDs into row Ids and rebuilds every reward choice. At runtime a reward choice checks the
 * current player's candy and rolls its reward tables to insert rewards, and a blueprint's Purchase
 * submits a command after a balance check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;
using SQLiteNetExtensions.Attributes;

using ChimaeraPlatform;
using ChimaeraPlatform.Models;
using ChimaeraPlatform.Storage;
using Treatfighter.Commands;
using Treatfighter.Models;
using Treatfighter.Utilities;
using Newtonsoft.Json;

namespace TreatFighterCalculator.Models
{
    public class AuthoredSweetenerRewardChoice
    {
        /// <summary>
        /// The JSON keys are short strings, so renaming one changes the file format.
        /// </summary>
        [JsonProperty("d")]
        public string Description { get; set; }

        /// <summary>
        /// This and the other table GUIDs are matched against ActivityRewardsTable.AuthoredId in
        /// Update.
        /// </summary>
        [JsonProperty("r")]
        public Guid RewardsTableId { get; set; }
        [JsonProperty("rc")]
        public int BaseRollCount { get; set; }

        [JsonProperty("at")]
        public Guid ArmorRewardsTableId { get; set; }
        [JsonProperty("ar")]
        public int ArmorRollCount { get; set; }

        [JsonProperty("mt")]
        public Guid MoveRewardsTableId { get; set; }
        [JsonProperty("mr")]
        public int MoveRollCount { get; set; }

        /// <summary>
        /// Keys are candy GUIDs and values are required amounts. Update skips any key that matches
        /// no stored Candy.
        /// </summary>
        [JsonProperty("c")]
        public Dictionary<Guid, int> RequiredCandy { get; set; }
    }


    public class AuthoredSweetener
    {
        [JsonProperty("Id")]
        public Guid AuthoredId { get; set; }
        [JsonProperty("n")]
        public string Name { get; set; }
        [JsonProperty("d")]
        public string Description { get; set; }
        [JsonProperty("p")]
        public int Price { get; set; }
        [JsonProperty("du")]
        public int Duration { get; set; }
        [JsonProperty("c")]
        public int CookCost { get; set; }
        [JsonProperty("s")]
        public Sweetness RequiredSweetness { get; set; }

        [JsonProperty("r")]
        public List<AuthoredSweetenerRewardChoice> RewardChoices { get; set; }
    }

    [Table("SweetenerRewardChoices")]
    public class SweetenerRewardChoice : AutoIncrementedTable
    {
        /// <summary>
        /// Links the choice to its owning blueprint row, and SweetenerBlueprint.RewardChoices
        /// queries by this column.
        /// </summary>
        [ForeignKey(typeof(SweetenerBlueprint))]
        public int SweetenerBlueprintId { get; set; }

        public string Description { get; set; }
        /// <summary>
        /// The three table Ids are integer row Ids. 0 means no table, and ApplyRewards skips that
        /// roll group.
        /// </summary>
        [ForeignKey(typeof(ActivityRewardsTable))]
        public int RewardsTableId { get; set; }
        public int BaseRollCount { get; set; }

        [ForeignKey(typeof(ActivityRewardsTable))]
        public int MoveRewardsTableId { get; set; }
        public int MoveRollCount { get; set; }

        [ForeignKey(typeof(ActivityRewardsTable))]
        public int ArmorRewardsTableId { get; set; }
        public int ArmorRollCount { get; set; }


        /// <summary>
        /// Each table property queries storage on every read.
        /// </summary>
        [Ignore]
        public ActivityRewardsTable RewardsTable => StorageService.Single<ActivityRewardsTable>(RewardsTableId);
        [Ignore]
        public ActivityRewardsTable MoveRewardsTable => StorageService.Single<ActivityRewardsTable>(MoveRewardsTableId);
        [Ignore]
        public ActivityRewardsTable ArmorRewardsTable => StorageService.Single<ActivityRewardsTable>(ArmorRewardsTableId);

        /// <summary>
        /// Loaded from storage fresh on every read, by this choice's Id.
        /// </summary>
        [Ignore]
        public IEnumerable<SweetenerCandy> RequiredCandy => StorageService.Load<SweetenerCandy>(c => c.SweetenerRewardChoiceId == Id);

        [Ignore]
        public bool HasIngredients
        {
            get
            {
                // Every required entry must be covered by one inventory stack of the same candy
                // type with at least the required amount, because stacks are not summed. For
                // example, needing 3 with two stacks of 2 gives false. With no required candy, All
                // returns true.
                IEnumerable<CandyInstance> candy = ChimaeraPlayer.Current.GetInventory().GetCandy();
                return RequiredCandy.All(kv => candy.Any(c => c.CandyType == kv.CandyType && c.Amount >= kv.Amount));

            }
        }

        /// <summary>
        /// Loads the SweetenerInstance by instanceId and the ChimaeraPlayer whose row Id equals
        /// fighter.InventoryId. For each table Id that is not 0, it rolls that table count times,
        /// joins the results of every roll and inserts them together. For example, with
        /// BaseRollCount 3, RewardsTable.Roll runs three times, and the table is loaded again for
        /// each roll. A count of 0 rolls nothing, and a negative count makes Enumerable.Range
        /// throw.
        /// </summary>
        public void ApplyRewards(Fighter fighter, int instanceId)
        {
            SweetenerInstance sweetener = StorageService.Single<SweetenerInstance>(instanceId);
            ChimaeraPlayer player = StorageService.Single<ChimaeraPlayer>(fighter.InventoryId);
            if (RewardsTableId != 0)
                Enumerable.Range(0, BaseRollCount).SelectMany(x => RewardsTable.Roll(sweetener, player)).InsertAll();

            if (MoveRewardsTableId != 0)
                Enumerable.Range(0, MoveRollCount).SelectMany(x => MoveRewardsTable.Roll(sweetener, player)).InsertAll();

            if (ArmorRewardsTableId != 0)
                Enumerable.Range(0, ArmorRollCount).SelectMany(x => ArmorRewardsTable.Roll(sweetener, player)).InsertAll();
        }
    }


    [Table("SweetenerBlueprints")]
    public class SweetenerBlueprint : AutoIncrementedTable, ISweetener, INamed, IPurchasable, Treatfighter.Interfaces.IAuthored
    {
        public Guid AuthoredId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int Price { get; set; }
        public int Duration { get; set; }

        public Sweetness RequiredSweetness { get; set; }

        /// <summary>
        /// Queried from storage on every read, so edits made elsewhere show up on the next access.
        /// </summary>
        [Ignore]
        public IEnumerable<SweetenerRewardChoice> RewardChoices => StorageService.Load<SweetenerRewardChoice>(s => s.SweetenerBlueprintId == Id);

		public int CookCost { get; set; }
		
		/// <summary>
		/// Builds a sort key from three parts. The first is the name of the Sweetness whose value
		/// is 4 minus RequiredSweetness. Next comes Price padded to 8 digits, so 150 becomes
		/// 00000150 and prices up to eight digits sort in numeric order. Last comes Name.
		/// </summary>
		[Ignore]
        public string SortOrder
        {
            get
            {
                string order = "";
                order += (Sweetness)(4 - (int) RequiredSweetness);
                order += Price.ToString("D8");
                order += Name;
                return order;
            }
        }

        /// <summary>
        /// If the balance check fails, it only logs and returns, and no command is sent. Otherwise
        /// the command carries the row Id, not the AuthoredId.
        /// </summary>
        public void Purchase()
        {
            if (!ChimaeraPlayer.Current.CheckBalance(Price))
            {
                Logger.Log("[PurchaseSweetener] " + ChimaeraPlayer.Current.Name + " doesn't have enough crystals.");
                return;
            }
            Logger.Log("[PurchaseSweetener] Purchasing sweetener " + Name + ".");
            Command.Submit(TreatfighterCommand.PurchaseSweetener, Id);
        }

        /// <summary>
        /// Copies the interface values, including every reward choice, into the authored classes
        /// before writing indented JSON. Each RequiredCandy dictionary is assigned by reference,
        /// not copied. A null RewardChoices makes Select throw, and that exception, like any other
        /// here, is logged and not rethrown.
        /// </summary>
        public static void CreateAuthoredSweetener(IAuthoredSweetener authoredSweetener, string filePath)
        {
            try
            {
                AuthoredSweetener authored = new AuthoredSweetener
                {
                    AuthoredId = authoredSweetener.AuthoredId,
                    Name = authoredSweetener.Name,
                    Description = authoredSweetener.Description,
                    Price = authoredSweetener.Price,
                    Duration = authoredSweetener.Duration,
                    CookCost = authoredSweetener.CookCost,
                    RequiredSweetness = authoredSweetener.RequiredSweetness,
                    RewardChoices = new List<AuthoredSweetenerRewardChoice>(authoredSweetener.RewardChoices.Select(rc =>
                        new AuthoredSweetenerRewardChoice
                        {
                            RewardsTableId = rc.RewardsTableId,
                            BaseRollCount = rc.BaseRollCount,
                            MoveRewardsTableId = rc.MoveRewardsTableId,
                            MoveRollCount = rc.MoveRollCount,
                            ArmorRewardsTableId = rc.ArmorRewardsTableId,
                            ArmorRollCount = rc.ArmorRollCount,
                            RequiredCandy = rc.RequiredCandy,
                            Description = rc.Description
                        }))
                };
                string toSerialize = JsonConvert.SerializeObject(authored, Formatting.Indented);

                DataImporter.SaveResource(toSerialize, filePath);
            }
            catch (Exception e)
            {
                Logger.LogError($"CreateAuthoredSweetener: {e}");
            }
        }

        /// <summary>
        /// Builds the same snapshot as CreateAuthoredSweetener but submits it as a command. Without
        /// a try/catch, a null RewardChoices throws to the caller.
        /// </summary>
        public static void UpdateAuthoredSweetener(IAuthoredSweetener authoredSweetener)
        {
            Logger.Log("[UpdateAuthoredSweetener] Updating sweetener! " + authoredSweetener.Name);
            var authored = new AuthoredSweetener
            {
                AuthoredId = authoredSweetener.AuthoredId,
                Name = authoredSweetener.Name,
                Description = authoredSweetener.Description,
                Price = authoredSweetener.Price,
                Duration = authoredSweetener.Duration,
                CookCost = authoredSweetener.CookCost,
                RequiredSweetness = authoredSweetener.RequiredSweetness,
                RewardChoices = new List<AuthoredSweetenerRewardChoice>(authoredSweetener.RewardChoices.Select(rc =>
                    new AuthoredSweetenerRewardChoice
                    {
                        RewardsTableId = rc.RewardsTableId,
                        BaseRollCount = rc.BaseRollCount,
                        MoveRewardsTableId = rc.MoveRewardsTableId,
                        MoveRollCount = rc.MoveRollCount,
                        ArmorRewardsTableId = rc.ArmorRewardsTableId,
                        ArmorRollCount = rc.ArmorRollCount,
                        RequiredCandy = rc.RequiredCandy,
                        Description = rc.Description
                    }))
            };
            Command.Submit(TreatfighterCommand.UpdateSweetener, authored);
        }

        /// <summary>
        /// Sends only the authored GUID.
        /// </summary>
        public static void DeleteAuthoredSweetener(Guid sweetenerId)
        {
            Logger.Log($"[DeleteAuthoredSweetener] Deleting sweetener  {sweetenerId}");
            Command.Submit(TreatfighterCommand.DeleteSweetener, sweetenerId);
        }


        /// <summary>
        /// Matches the blueprint by AuthoredId, then updates it or creates it. In both cases every
        /// reward choice is rebuilt from the authored list. index is passed unchanged to each
        /// UndoLog call.
        /// </summary>
        public static
        void Update(AuthoredSweetener authoredSweetener, int index)
        {
            SweetenerBlueprint existing = StorageService.Single<SweetenerBlueprint>(g => g.AuthoredId == authoredSweetener.AuthoredId);
            if (existing == null)
            {
                // A new blueprint must be inserted before the loop below, because each reward
                // choice reads existing.Id.
                existing = new SweetenerBlueprint
                {
                    AuthoredId = authoredSweetener.AuthoredId,
                    Name = authoredSweetener.Name,
                    Description = authoredSweetener.Description,
                    Price = authoredSweetener.Price,
                    Duration = authoredSweetener.Duration,
                    CookCost = authoredSweetener.CookCost,
                    RequiredSweetness = authoredSweetener.RequiredSweetness,
                };
                UndoLog.Added(existing, index);
                StorageService.Insert(existing);
            }
            else
            {
                // Assigns the same GUID the row was just matched on.
                existing.AuthoredId = authoredSweetener.AuthoredId;
                UndoLog.Do(existing, "Name", authoredSweetener.Name, index);
                UndoLog.Do(existing, "Description", authoredSweetener.Description, index);
                UndoLog.Do(existing, "Price", authoredSweetener.Price, index);
                UndoLog.Do(existing, "Duration", authoredSweetener.Duration, index);
                UndoLog.Do(existing, "CookCost", authoredSweetener.CookCost, index);
                UndoLog.Do(existing, "RequiredSweetness", (int) authoredSweetener.RequiredSweetness, index);

                // Old reward choices and their candy rows are deleted rather than compared, and
                // the loop below creates all of them again from the authored data.
                var rewardChoices = existing.RewardChoices;
                foreach (var rc in rewardChoices)
                {
                    rc.Delete();
                    rc.RequiredCandy.DeleteAll();
                }
                existing.Save();
            }
            // Each table GUID is turned into a row Id, or 0 when no table has that AuthoredId. A
            // GUID with no matching table therefore leaves that roll group empty in ApplyRewards.
            foreach (var arc in authoredSweetener.RewardChoices)
            {
                ActivityRewardsTable rewards = StorageService.Single<ActivityRewardsTable>(rt => rt.AuthoredId == arc.RewardsTableId);
                int rewardsTableId = 0;
                if (rewards != null)
                    rewardsTableId = rewards.Id;

                ActivityRewardsTable moveRewards = StorageService.Single<ActivityRewardsTable>(rt => rt.AuthoredId == arc.MoveRewardsTableId);
                int moveRewardsTableId = 0;
                if (moveRewards != null)
                    moveRewardsTableId = moveRewards.Id;

                ActivityRewardsTable armorRewards = StorageService.Single<ActivityRewardsTable>(rt => rt.AuthoredId == arc.ArmorRewardsTableId);
                int armorRewardsTableId = 0;
                if (armorRewards != null)
                    armorRewardsTableId = armorRewards.Id;

                SweetenerRewardChoice newRewardChoice = new SweetenerRewardChoice
                {
                    SweetenerBlueprintId = existing.Id,
                    RewardsTableId = rewardsTableId,
                    BaseRollCount = arc.BaseRollCount,
                    MoveRewardsTableId = moveRewardsTableId,
                    MoveRollCount = arc.MoveRollCount,
                    ArmorRewardsTableId = armorRewardsTableId,
                    ArmorRollCount = arc.ArmorRollCount,
                    Description = arc.Description
                };
                // Inserted before the candy loop so that newRewardChoice.Id is available for the
                // SweetenerCandy rows.
                newRewardChoice.Insert();

                // arc.RequiredCandy must not be null, or this foreach throws.
                foreach (var ckv in arc.RequiredCandy)
                {
                    Candy candy = StorageService.Single<Candy>(c => c.AuthoredId == ckv.Key);
                    // Unknown candy GUIDs are dropped without a log, so the stored choice asks for
                    // fewer candies than the authored one.
                    if (candy == null)
                        continue;
                    // CandyType stores the Candy row Id, not the GUID.
                    StorageService.Insert(new SweetenerCandy
                    {
                        SweetenerRewardChoiceId = newRewardChoice.Id,
                        CandyType = candy.Id,
                        Amount = ckv.Value
                    });
                }
            }
        }


    }


}
