/*
 * Represents a fighter listed for exchange at a price with an expiration time. Purchase and Cancel
 * only submit commands with the listing Id. View marks the matching SoldFighter record as viewed,
 * if one exists. Delist and Relist switch the fighter between Available and Exchange status and
 * delete or restore this listing.
 */
using ChimaeraPlatform;
using ChimaeraPlatform.Models;
using ChimaeraPlatform.Storage;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;
using System;
using System.Linq;
using Treatfighter.Commands;

namespace Treatfighter.Models
{
    [SQLite.Table("FightersForSale")]
    public class FighterForSale : AutoIncrementedTable
    {
        [ForeignKey(typeof(TreatfighterPlayerInventory))]
        [JsonIgnore]
        public string InventoryId { get; set; }

        [ForeignKey(typeof(Fighter))]
        [JsonProperty("f"), JsonRequired]
        public int FighterId { get; set; }

        [Ignore, JsonIgnore]
        public Fighter Fighter
        {
            get { return StorageService.Single<Fighter>(FighterId); }
        }

        [JsonProperty("p"), JsonRequired]
        public int Price { get; set; }

        [JsonProperty("e"), JsonRequired]
        public DateTime Expiration { get; set; }

        [JsonIgnore]
        public string SoldTo { get; set; }

        public void Purchase()
        {
            Command.Submit(TreatfighterCommand.PurchaseFighterForSale, Id);
        }

        public void Cancel()
        {
            Command.Submit(TreatfighterCommand.CancelFighterSale, Id);
        }

        public void View()
        {
            var soldFighter = StorageService.Single<SoldFighter>(f => f.FighterForSaleId == Id, true);

            // A listing that has no sale record is left unchanged.
            if (soldFighter == null) return;

            soldFighter.Viewed = true;

            soldFighter.Save();
        }

        public void Delist()
        {
            var fighter = Fighter;

            // The fighter's status is saved before the listing is deleted, and Relist reverses
            // both steps, setting Exchange and restoring the row.
            fighter.Status = FighterStatus.Available;

            fighter.Save();

            this.Delete();

            Logger.Log($"[DelistFighter] Fighter delisted {fighter.Id} {Expiration}");
        }

        public void Relist()
        {
            var fighter = Fighter;

            fighter.Status = FighterStatus.Exchange;

            fighter.Save();

            this.Restore();

            Logger.Log($"[DelistFighter] Fighter relisted {fighter.Id}");
        }
    }
}
