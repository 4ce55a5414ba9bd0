/*
 * Handles a command whose message is the id of a fighter sale listing, letting the listing's owner
 * take it off sale. Validate loads the listing and its fighter from storage and rejects each
 * failing case by sending a command error and logging a warning. It stores both objects in fields,
 * so it must run before either execute method, and both execute methods delist the same way. Undo
 * reloads the listing, deleted ones included, and restores it only for the same player within the
 * current block, setting the fighter back to Exchange status.
 */
using System;
using System.Linq;
using ChimaeraPlatform;
using ChimaeraPlatform.Models;
using ChimaeraPlatform.Storage;
using ChimaeraPlatform.Interfaces;
using Treatfighter.Commands;
using Treatfighter.Models;

namespace Treatfighter.Internal
{
    [CommandHandler(TreatfighterCommand.CancelFighterSale)]
    internal class CancelFighterSale : BaseCommandHandler<int>
    {
        /// <summary>
        /// Set by Validate and read by ExecutePending and ExecuteUpdate; ExecuteUndo reloads both
        /// instead of trusting them.
        /// </summary>
        FighterForSale listing;
        Fighter fighter;

        public override Boolean Validate()
        {
            var commandName = "Cancel Fighter Sale";
            var errorMessage = "Could not validate command.";

            // The message itself is the listing id; the listing is looked up with forcePersistent
            // set.
            this.listing = StorageService.Single<FighterForSale>(this.Message, forcePersistent: true);

            if (this.listing is null)
            {
                errorMessage = "Invalid FighterForSale Id!";
                this.SendCommandError(commandName, errorMessage);
                Logger.LogWarning($"[{commandName}] {errorMessage}");
                return false;
            }

            // A listing that IsPersistent reports as not persistent is refused, and the error
            // tells the player to wait.
            if (!StorageService.IsPersistent(this.listing))
            {
                errorMessage = "Invalid FighterForSale Id (it's pending. please wait)!";
                this.SendCommandError(commandName, errorMessage);
                Logger.LogWarning($"[{commandName}] {errorMessage}");
                return false;
            }
            this.fighter = StorageService.Single<Fighter>(this.listing.FighterId, forcePersistent: true);
            if (this.fighter is null)
            {
                errorMessage = $"Fighter ({this.listing.FighterId}) doesn't exist.";
                this.SendCommandError(commandName, errorMessage);
                Logger.LogWarning($"[{commandName}] {errorMessage}");
                return false;
            }

            // Ownership is checked on the fighter, not on the listing record.
            if (!this.TargetPlayer.Owns(this.fighter))
            {
                errorMessage = $"{this.TargetPlayer.Name} is not the owner of Fighter {this.fighter.Id}.";
                this.SendCommandError(commandName, errorMessage);
                Logger.LogWarning($"[{commandName}] {errorMessage}");
                return false;
            }

            // Passes when the fighter is pending or has Exchange status; fails only when neither
            // holds.
            if (!this.fighter.IsPending && this.fighter.Status != FighterStatus.Exchange)
            {
                errorMessage = $"Fighter {this.fighter.Id} is not listed for sale.";
                this.SendCommandError(commandName, errorMessage);
                Logger.LogWarning($"[{commandName}] {errorMessage}");
                return false;
            }

            return true;
        }

        public override void ExecutePending()
        {
            this.listing.Delist();
            Logger.Log($"[CancelFighterSale] Delisted {this.fighter}");
        }
        public override void ExecuteUpdate()
        {
            this.listing.Delist();
            Logger.Log($"[CancelFighterSale] Delisted {this.fighter}");
        }
        public override void ExecuteUndo()
        {
            // Loaded with includeDeleted so a listing removed by this command can still be found.
            this.listing = StorageService.Single<FighterForSale>(this.Message, includeDeleted: true);
            if (this.listing == null)
            {
                Logger.LogWarning($"[CancelFighterSale] Undo failed. No listing was found {this.Message}");
                return;
            }
            // The listing's InventoryId must equal the player's id, which is how undo ties the
            // listing to the target player.
            if (this.listing.InventoryId != this.TargetPlayer.Id)
            {
                Logger.LogWarning($"[CancelFighterSale] Undo failed. Listing {this.Message} not owned by {this.TargetPlayer}");
                return;
            }
            // Undo only applies to a listing deleted at the current block height; one delisted in
            // an earlier block is left alone.
            if (this.listing.DeletedHeight != Chimaera.CurrentBlockHeight)
            {
                Logger.LogWarning($"[CancelFighterSale] Undo failed. Listing {this.Message} not delisted this block.");
                return;
            }

            this.listing.Restore();

            // The fighter comes from the restored listing and is saved back in Exchange status, so
            // it shows as for sale again.
            this.fighter = this.listing.Fighter;
            this.fighter.Status = FighterStatus.Exchange;
            this.fighter.Save();

            Logger.Log($"[CancelFighterSale] Undid {this.Message} for {this.fighter}");
        }

    }

}
