/*
 * Buys an exchange listing whose id is the whole message. Validate loads the listing, the fighter
 * and the seller into fields for ExecuteUpdate. ExecuteUpdate charges the buyer the full price and
 * pays the seller the price minus the configured exchange share, then moves the fighter to the
 * buyer. It also records a SoldFighter row with the block height and soft-deletes the listing.
 * ExecuteUndo reloads the deleted listing, requires that it was deleted this block, and reverses
 * each transfer.
 */
using ChimaeraPlatform;
using ChimaeraPlatform.Models;
using ChimaeraPlatform.Storage;
using System;
using System.Linq;
using Treatfighter.Commands;
using Treatfighter.Models;

namespace Treatfighter.Internal
{
    [CommandHandler(TreatfighterCommand.PurchaseFighterForSale)]
    class PurchaseFighterForSale : BaseCommandHandler<int>
    {
        private FighterForSale listing;
        private ChimaeraPlayer seller;
        private Fighter fighter;

        public override bool Validate()
        {
            string title = "Purchase Fighter For Sale";
            string errorDescription = "";
            listing = StorageService.Single<FighterForSale>(Message);
            if (listing == null)
            {
                errorDescription = "Invalid FighterForSale Id.";
                SendCommandError(title, errorDescription);
                Logger.LogWarning($"[{title}] {errorDescription}");
                return false;
            }
            // A listing that is not yet persistent is still pending and cannot be bought.
            if (!StorageService.IsPersistent(listing))
            {
                errorDescription = "Invalid FighterForSale Id (it's pending. please wait)!";
                SendCommandError(title, errorDescription);
                Logger.LogWarning($"[{title}] {errorDescription}");
                return false;
            }
            if (!TargetPlayer.CheckBalance(listing.Price))
            {
                errorDescription = $"Player {TargetPlayer.Name} does not have enough Crystals to purchase Fighter {listing.FighterId}.";
                SendCommandError(title, errorDescription);
                Logger.LogWarning($"[{title}] {errorDescription}");
                return false;
            }
            fighter = StorageService.Single<Fighter>(listing.FighterId);
            if (fighter == null)
            {
                errorDescription = $"Fighter ({listing.FighterId}) doesn't exist.";
                SendCommandError(title, errorDescription);
                Logger.LogWarning($"[{title}] {errorDescription}");
                return false;
            }
            if (fighter.Status != FighterStatus.Exchange)
            {
                errorDescription = $"Fighter ({fighter.Id}) is not listed on the Exchange.";
                SendCommandError(title, errorDescription);
                Logger.LogWarning($"[{title}] {errorDescription}");
                return false;
            }
            // The seller is the fighter's current owner, taken from the fighter's InventoryId.
            seller = StorageService.Single<ChimaeraPlayer>(fighter.InventoryId);
            if (seller == null)
            {
                errorDescription = $"Seller doesn't exist.";
                SendCommandError(title, errorDescription);
                Logger.LogWarning($"[{title}] {errorDescription}");
                return false;
            }
            // Only a listing whose Expiration is earlier than the current block time is refused;
            // an equal time still passes.
            if (listing.Expiration < TreatfighterGame.StateInternal.CurrentBlockTimeUtc)
            {
                errorDescription = $"Listing has expired.";
                SendCommandError(title, errorDescription);
                Logger.LogWarning($"[{title}] {errorDescription}");
                return false;
            }
            TreatfighterPlayerInventory inv = TargetPlayer.GetInventory();
            // The buyer needs at least one free roster slot for the incoming fighter.
            if (inv.AvailableTreatSlots <= 0)
            {
                errorDescription = $"Player {TargetPlayer.Id} doesn't have enough roster slots left.";
                SendCommandError(title, errorDescription);
                Logger.LogWarning($"[{title}] {errorDescription}");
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
            TargetPlayer.SpendCrystals(listing.Price);
            // The seller keeps 1 minus the configured share; with a share of 0.1 and a price of
            // 250 the seller gets 225, and with a price of 99 the product 89.1 is truncated to 89.
            float percent = 1 - TreatfighterGame.StateInternal.GetConfigurationValue<float>("ExchangeSalePercentage");
            seller.AwardCrystals((int)(listing.Price * percent));

            fighter.Status = FighterStatus.Available;
            fighter.InventoryId = TargetPlayer.Id;
            fighter.Save();

            // The SoldFighter row keyed by listing id is what ExecuteUndo looks up to confirm the
            // sale.
            listing.SoldTo = TargetPlayer.Id;
            new SoldFighter { FighterForSaleId = listing.Id, InventoryId = listing.InventoryId, DeletedHeight = Chimaera.CurrentBlockHeight }.Insert();
            listing.Delete();
            
            // Both players change rosters, so each player's prestige is recomputed.
            TargetPlayer.UpdatePrestige();
            seller.UpdatePrestige();

            Logger.Log($"[PurchaseFighterForSale] Successful purchase of {fighter.Name} by {TargetPlayer.Id} from {seller.Id}.");
        }

        public override void ExecuteUndo()
        {
            // true is passed so the listing that ExecuteUpdate soft-deleted can still be loaded.
            listing = StorageService.Single<FighterForSale>(Message, true);
            if (listing == null)
            {
                Logger.LogWarning($"[PurchaseFighterForSale] Undo failed. Listing {Message} not found.");
                return;
            }
            // Only a sale completed in the current block can be undone.
            if (listing.DeletedHeight != Chimaera.CurrentBlockHeight)
            {
                Logger.LogWarning($"[PurchaseFighterForSale] Undo failed. Listing {Message} not sold this block.");
                return;
            }
            if (listing.SoldTo != TargetPlayer.Name)
            {
                Logger.LogWarning($"[PurchaseFighterForSale] Undo failed. Listing {Message} not sold to {TargetPlayer}.");
                return;
            }
            fighter = StorageService.Single<Fighter>(listing.FighterId);
            if (fighter == null)
            {
                Logger.LogWarning($"[PurchaseFighterForSale] Undo failed. Fighter {listing.FighterId} doesn't exist");
                return;
            }
            if (!TargetPlayer.Owns(fighter))
            {
                Logger.LogWarning($"[PurchaseFighterForSale] Undo failed. Fighter {listing.FighterId} not owned by {TargetPlayer}");
                return;
            }
            var sold = StorageService.Single<SoldFighter>(s => s.FighterForSaleId == listing.Id, includeDeleted: true);
            if (sold == null)
            {
                Logger.LogWarning($"[PurchaseFighterForSale] Undo failed. No SoldFighter found!");
                return;
            }
            // The seller comes from the listing, because the fighter's InventoryId now points at
            // the buyer.
            seller = StorageService.Single<ChimaeraPlayer>(listing.InventoryId);

            listing.Restore();
            float percent = 1 - TreatfighterGame.StateInternal.GetConfigurationValue<float>("ExchangeSalePercentage");
            TargetPlayer.AwardCrystals(listing.Price);
            // Awarding the negated share takes back what the seller received; the cast truncates
            // toward zero, so -89.1 becomes -89, the same amount as the payout.
            seller.AwardCrystals((int)(listing.Price * -percent));

            // The fighter returns to the seller and goes back on the exchange.
            fighter.Status = FighterStatus.Exchange;
            fighter.InventoryId = seller.Id;
            fighter.Save();

            // Clearing SoldTo and destroying the SoldFighter row return the restored listing to
            // its unsold state.
            listing.SoldTo = "";
            sold.Destroy();
            listing.Save();

            TargetPlayer.UpdatePrestige();
            seller.UpdatePrestige();

            Logger.Log($"[PurchaseFighterForSale] Undid {Message}.");
        }
    }
}
