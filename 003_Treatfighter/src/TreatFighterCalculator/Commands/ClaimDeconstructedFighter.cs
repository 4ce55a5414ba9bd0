/*
 * Claims a finished deconstruction for the target player, turning its recorded candy yield into
 * inventory candy and removing the fighter. Validate loads the deconstruction named by the message
 * id into a field that ExecuteUpdate reads, so Validate has to run first. The update grants every
 * candy record to the player's inventory, deletes those records, the fighter and the
 * deconstruction, then recomputes prestige. ExecutePending does the same work as ExecuteUpdate.
 * ExecuteUndo reverses a claim only when it was made by this command in the current block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ChimaeraPlatform;
using ChimaeraPlatform.Interfaces;
using ChimaeraPlatform.Models;
using Treatfighter.Models;
using ChimaeraPlatform.Storage;
using Treatfighter.Commands;

namespace TreatFighterCalculator.Commands
{
    [CommandHandler(TreatfighterCommand.ClaimDeconstructedFighter)]
    public class ClaimDeconstructedFighter : BaseCommandHandler<int> // Message = deconstruction id
    {
        #region Properties
        /// <summary>
        /// Set by Validate and reused by ExecuteUpdate; it stays null if no deconstruction matches
        /// the message id.
        /// </summary>
        private Deconstruction deconstruction;
        #endregion

        #region Overrides
        public override bool Validate()
        {
            deconstruction = StorageService.Single<Deconstruction>(Message);
            const string commandName = "Claim Desconstructed Fighter";
            string errorMessage = "Could not validate command.";
            if (deconstruction == null)
            {
                errorMessage = $"Deconstruction instance does not exist. {Message}";
                SendCommandError(commandName, errorMessage);
                Logger.LogWarning($"[{commandName}] {errorMessage}");
                return false;
            }
            // Ownership is checked through the deconstruction's fighter, not the deconstruction
            // record.
            if (!TargetPlayer.Owns(deconstruction.Fighter))
            {
                errorMessage = $"Deconstruction instance is not owned by player {TargetPlayer}. {Message}";
                SendCommandError(commandName, errorMessage);
                Logger.LogWarning($"[{commandName}] {errorMessage}");
                return false;
            }
            // Only a Finished deconstruction can be claimed, so claiming one that is still in
            // progress fails here.
            if (deconstruction.State != ActivityState.Finished)
            {
                errorMessage = $"Deconstruction instance is not finished. {Message}";
                SendCommandError(commandName, errorMessage);
                Logger.LogWarning($"[{commandName}] {errorMessage}");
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
            var deconstructedCandies = StorageService.Load<DeconstructedCandy>(d => d.DeconstructionId == deconstruction.Id);
            var inventory = TargetPlayer.GetInventory();
            // Each candy record gives its own grant, so two records of the same type are granted
            // separately.
            deconstructedCandies.ForEach(r => inventory.GrantCandy(r.CandyType, r.Quantity));
            deconstructedCandies.DeleteAll();
            deconstruction.Fighter.Delete();
            // The command index is stamped before the delete so that ExecuteUndo can match it
            // against its own Index.
            deconstruction.ClaimedIndex = Index;
            deconstruction.Delete();
            TargetPlayer.UpdatePrestige();
            Logger.Log($"[ClaimDeconstructedFighter] Claimed deconstructed fighter {Message}");
        }
        public override void ExecuteUndo()
        {
            // Unlike Validate, this load passes true, because ExecuteUpdate deleted the record
            // being undone.
            var deconstruction = StorageService.Single<Deconstruction>(Message, true);
            if (deconstruction == null)
            {
                Logger.LogWarning($"[ClaimDeconstructedFighter] Undo failed. No deconstruction found {Message}");
                return;
            }
            // The inventory id on the deconstruction has to equal the player id for the undo to go
            // ahead.
            if (deconstruction.InventoryId != TargetPlayer.Id)
            {
                Logger.LogWarning($"[ClaimDeconstructedFighter] Undo failed. Deconstruction {Message} not done by {TargetPlayer}");
                return;
            }
            // Both checks are needed: the record must have been deleted at the current block
            // height and claimed by this same command index.
            if (deconstruction.DeletedHeight != Chimaera.CurrentBlockHeight || deconstruction.ClaimedIndex != Index)
            {
                Logger.LogWarning($"[ClaimDeconstructedFighter] Undo failed. Deconstruction {Message} not performed this block.");
                return;
            }
            if (!TargetPlayer.Owns(deconstruction.Fighter))
            {
                Logger.LogWarning($"[ClaimDeconstructedFighter] Undo failed. Fighter from deconstruction {Message} not owned by {TargetPlayer}");
                return;
            }

            var deconstructedCandies = StorageService.Load<DeconstructedCandy>(d => d.DeconstructionId == deconstruction.Id, true);
            var inventory = TargetPlayer.GetInventory();
            deconstructedCandies.RestoreAll(); // Put the candies back
            var candy = new Dictionary<int, int>();
            // Candy types are keys here, so quantities of a repeated type are summed.
            deconstructedCandies.ForEach(r => candy[r.CandyType] = (candy.TryGetValue(r.CandyType, out var q) ? q : 0) + r.Quantity);
            // Example: records of type 3 with quantities 2 and 5 give {3: 7}, and that total is
            // deducted in a single call.
            inventory.DeductCandy(candy);
            // The deconstruction and the fighter are restored after the candy is put back, in
            // reverse of the update's order.
            deconstruction.Restore(); // Bring back the deconstruction
            deconstruction.Fighter.Restore(); // Bring back the fighter
            TargetPlayer.UpdatePrestige();
            Logger.Log($"[ClaimDeconstructedFighter] Undid {Message}");
        }
        #endregion
    }
}
