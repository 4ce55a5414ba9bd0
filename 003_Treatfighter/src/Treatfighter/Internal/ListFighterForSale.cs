/*
 * Puts an owned fighter on the exchange. Validate checks the fighter and the price and reads the
 * listing fee from configuration. ExecuteUpdate charges the fee, marks the fighter Exchange and
 * stores the message itself as the listing record. ExecuteUndo reloads the fighter, destroys its
 * listing and refunds the fee read again from configuration.
 */
using ChimaeraPlatform;
using ChimaeraPlatform.Storage;
using System;
using System.Collections.Generic;
using System.Linq;
using Treatfighter.Commands;
using Treatfighter.Models;

namespace Treatfighter.Internal
{
    [CommandHandler(TreatfighterCommand.ListFighterForSale)]
    class ListFighterForSale : BaseCommandHandler<FighterForSale>
    {
        private Fighter fighter;
        /// <summary>
        /// Replaced by the configured ExchangeListingFee in Validate and ExecuteUndo before it is
        /// spent or refunded.
        /// </summary>
        private int listingFee = 10;

        public override bool Validate()
        {
            string title = "List Fighter For Sale";
            string errorDescription = "";
            fighter = StorageService.Single<Fighter>(Message.FighterId);
            if (fighter == null)
            {
                errorDescription = $"Fighter {Message.FighterId} does not exist!";
                SendCommandError(title, errorDescription);
                Logger.LogWarning($"[{title}] {errorDescription}");
                return false;
            }
            if (!TargetPlayer.Owns(fighter))
            {
                errorDescription = $"Fighter {fighter.Id} does not belong to player {TargetPlayer.Name}";
                SendCommandError(title, errorDescription);
                Logger.LogWarning($"[{title}] {errorDescription}");
                return false;
            }
            // Cooking, already listed, or otherwise busy fighters are refused.
            if (fighter.Status != FighterStatus.Available)
            {
                errorDescription = $"Fighter {fighter.Name} is not available! {fighter.Status} {fighter.IsPending} {fighter.Id}";
                SendCommandError(title, errorDescription);
                Logger.LogWarning($"[{title}] {errorDescription}");
                return false;
            }
            if (fighter.IsAccountBound)
            {
                errorDescription = $"Fighter {fighter.Name} is Account Bound and cannot be sold! {fighter.Id}";
                SendCommandError(title, errorDescription);
                Logger.LogWarning($"[{title}] {errorDescription}");
                return false;
            }
            // Only negative prices are rejected; a price of zero is accepted.
            if (Message.Price < 0)
            {
                errorDescription = $"Listing price for Fighter {fighter.Id} cannot be negative!";
                SendCommandError(title, errorDescription);
                Logger.LogWarning($"[{title}] {errorDescription}");
                return false;
            }
            // The fee is checked against the player's balance here, and the same value is spent in
            // ExecuteUpdate.
            listingFee = TreatfighterGame.StateInternal.GetConfigurationValue<int>("ExchangeListingFee");
            if (!TargetPlayer.CheckBalance(listingFee))
            {
                errorDescription = "Player doesn't have enough crystals!";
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
            TargetPlayer.SpendCrystals(listingFee);
            fighter.Status = FighterStatus.Exchange;
            fighter.Save();
            // The message becomes the stored listing: InventoryId records the seller, and an empty
            // SoldTo marks it unsold until PurchaseFighterForSale sets it.
            Message.InventoryId = TargetPlayer.Id;
            Message.SoldTo = "";
            StorageService.Insert(Message);
            Logger.Log($"[ListFighterForSale] Listed {fighter} for sale!");
        }

        public override void ExecuteUndo()
        {
            fighter = StorageService.Single<Fighter>(Message.FighterId);
            if (fighter == null)
            {
                Logger.LogWarning($"[ListFighterForSale] Undo failed. Fighter {Message.FighterId} not found");
                return;
            }
            if (!TargetPlayer.Owns(fighter))
            {
                Logger.LogWarning($"[ListFighterForSale] Undo failed. Fighter {fighter.Id} not owned by {TargetPlayer}");
                return;
            }
            // Only a fighter still on the exchange has a listing to remove.
            if (fighter.Status != FighterStatus.Exchange)
            {
                Logger.LogWarning($"[ListFighterForSale] Undo failed. Fighter {fighter.Id} not on the exchange");
                return;
            }
            // The refund uses the configured fee at undo time, which is the same value charged
            // when configuration has not changed.
            listingFee = TreatfighterGame.StateInternal.GetConfigurationValue<int>("ExchangeListingFee");
            // The listing is found by fighter id and destroyed outright.
            var listing = StorageService.Single<FighterForSale>(f => f.FighterId == fighter.Id);
            listing.Destroy();
            TargetPlayer.AwardCrystals(listingFee);
            fighter.Status = FighterStatus.Available;
            fighter.Save();
            
            
            Logger.Log($"[ListFighterForSale] Undid listing for {fighter.Id}");
        }
    }
}
