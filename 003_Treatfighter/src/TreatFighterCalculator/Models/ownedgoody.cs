/*
 * Tracks one goody a player holds and how many of its uses are spent. Use spends one use by
 * linking a consumer to this row. DeleteIfDepleted removes the row once no uses remain and the
 * caller's check returns zero or less.
 */
namespace TreatFighterCalculator.Models
{
    using System;
    using ChimaeraPlatform;
    using ChimaeraPlatform.Models;
    using ChimaeraPlatform.Storage;
    using SQLite;
    using SQLiteNetExtensions.Attributes;
    using Treatfighter.Interfaces;
    using Treatfighter.Models;

    [Table("OwnedGoodies")]
    public class OwnedGoody : AutoIncrementedTable, IInventoryItem
    {
        [ForeignKey(typeof(Goody))]
        public int GoodyId { get; set; }

        [ForeignKey(typeof(TreatfighterPlayerInventory))]
        public string InventoryId { get; set; }

        public int UseCount { get; set; }

        public int PurchaseBlock { get; set; }

        [Ignore]
        public Goody Goody => StorageService.Single<Goody>(this.GoodyId, true);

        /// <summary>
        /// Reads Uses from the goody's current definition, so editing Uses changes the count for
        /// goodies already owned, and the result can drop below zero.
        /// </summary>
        [Ignore]
        public int RemainingUses => this.Goody.Uses - this.UseCount;

        public void Use<T>(T storableConsumer) where T : class, IGoodyConsumer, IStorable
        {
            // Does nothing when no uses remain; the consumer is saved before the use count rises.
            if (this.RemainingUses > 0)
            {
                storableConsumer.AppliedGoodyId = this.Id;
                storableConsumer.Save();
                this.UseCount += 1;
                this.Save();

                Logger.Log($"{this} has {this.RemainingUses} remaining uses.");
            }
        }

        public void DeleteIfDepleted(Func<int> checkCount)
        {
            if (this.RemainingUses <= 0)
            {
                // A positive checkCount result keeps the depleted row in place.
                if (checkCount() > 0)
                {
                    return;
                }

                Logger.Log($"{this} has been depleted, deleting.");
                this.Delete();
            }
        }
    }
}
