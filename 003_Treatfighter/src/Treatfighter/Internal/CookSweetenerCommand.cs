/*
 * Checks and applies a request to cook a sweetener instance for a fighter, and can undo it within
 * the same block. Validate loads the fighter, the sweetener instance and the reward choice into
 * fields, so it must succeed before ExecutePending or ExecuteUpdate run. ExecuteUpdate charges
 * candy and crystals, may consume a goody, stamps the start block and marks both records busy.
 * ExecuteUndo does not rely on Validate. It reloads everything from the message and reverses the
 * charges only if the instance started at the current block height.
 */
using ChimaeraPlatform;
using ChimaeraPlatform.Interfaces;
using ChimaeraPlatform.Models;
using ChimaeraPlatform.Storage;
using System;
using System.Collections.Generic;
using System.Linq;
using Treatfighter.Commands;
using TreatFighterCalculator.Models;
using Treatfighter.Models;

namespace Treatfighter.Internal
{
    [CommandHandler(TreatfighterCommand.CookSweetener)]
    class CookSweetenerCommand : BaseCommandHandler<CookSweetenerMessage>
    {
        /// <summary>
        /// Set by Validate and read by ExecuteUpdate; ExecuteUndo reassigns fighter and sweetener
        /// itself.
        /// </summary>
        private Fighter fighter;
        private SweetenerInstance sweetener;
        private SweetenerRewardChoice rewardChoice;

        public override bool Validate()
        {
            string title = "Cook Sweetener";
            string errorDescription = "Could not validate command.";
            // Zero is rejected before any storage lookup so an empty id never reaches
            // StorageService.
            if (Message.FighterId == 0)
            {
                errorDescription = "A valid fighter id is required!";
                SendCommandError(title, errorDescription);
                Logger.LogWarning($"[{title}] {errorDescription}");
                return false;
            }

            fighter = StorageService.Single<Fighter>(Message.FighterId);
            if (fighter == null)
            {
                errorDescription = "A valid fighter is required!";
                SendCommandError(title, errorDescription);
                Logger.LogWarning($"[{title}] {errorDescription}");
                return false;
            }
            if (!TargetPlayer.Owns(fighter))
            {
                errorDescription = "Player doesn't own fighter.";
                SendCommandError(title, errorDescription);
                Logger.LogWarning($"[{title}] {errorDescription}");
                return false;
            }
            // Only an Available fighter can start cooking; the extra log line records the current
            // status and activity id, and `?.` covers a fighter with no activity.
            if (fighter.Status != FighterStatus.Available)
            {
                errorDescription = "Fighter isn't currently available.";
                SendCommandError(title, errorDescription);
                Logger.LogWarning($"[{title}] {errorDescription}");
                Logger.LogWarning($"Status of {fighter.Id} is {fighter.Status} {fighter.Activity?.Id}");
                return false;
            }
            sweetener = StorageService.Single<SweetenerInstance>(Message.SweetenerId);
            // If the id does not resolve to an instance this player owns, fall back to a matching
            // instance of the blueprint in the player's inventory that has never started.
            if (sweetener == null || !TargetPlayer.Owns(sweetener))
            {
                sweetener = StorageService.Single<SweetenerInstance>(s => s.SweetenerId == Message.BlueprintId && s.InventoryId == TargetPlayer.Id && s.State == ActivityState.NeverStarted);
            }
            if (sweetener == null)
            {
                errorDescription = $"Sweetener instance doesn't exist. {Message.SweetenerId}.";
                SendCommandError(title, errorDescription);
                Logger.LogWarning($"[{title}] {errorDescription}");
                return false;
            }
            // A record that is not yet persistent is still pending and cannot be cooked.
            if (!StorageService.IsPersistent(sweetener))
            {
                errorDescription = $"Can't cook sweetener {sweetener.Id} while it's pending.";
                SendCommandError(title, errorDescription);
                Logger.LogWarning($"[{title}] {errorDescription}");
                return false;
            }
            // Relies on the ActivityState ordering: InProgress and every later state count as
            // already started.
            if (sweetener.State >= ActivityState.InProgress)
            {
                errorDescription = $"Sweetener instance {sweetener.Id} is already cooking.";
                SendCommandError(title, errorDescription);
                Logger.LogWarning($"[{title}] {errorDescription}");
                return false;
            }
            if (!TargetPlayer.Owns(sweetener))
            {
                errorDescription = $"Player doesn't own sweetener. {sweetener.Id}.";
                SendCommandError(title, errorDescription);
                Logger.LogWarning($"[{title}] {errorDescription}");
                return false;
            }
            if (!TargetPlayer.CheckBalance(sweetener.CookCost))
            {
                errorDescription = $"Player didn't have enough Crystals.";
                SendCommandError(title, errorDescription);
                Logger.LogWarning($"[{title}] {errorDescription}");
                return false;
            }
            // The requested choice is written to the instance before HasIngredients is read;
            // ExecuteUpdate writes the validated choice's Id again.
            sweetener.RewardChoiceId = Message.RewardChoiceId;
            if (!sweetener.HasIngredients)
            {
                errorDescription = $"Player didn't have enough ingredients.";
                SendCommandError(title, errorDescription);
                Logger.LogWarning($"[{title}] {errorDescription}");
                return false;
            }
            // Together with the next check this requires HighestAppliedSweetener <
            // RequiredSweetness <= Sweetness; with highest 3 and sweetness 7, values 4 to 7 pass,
            // while 3 and 8 fail.
            if (sweetener.RequiredSweetness <= fighter.HighestAppliedSweetener)
            {
                errorDescription = $"Already applied equal or higher sweetener to this fighter.";
                SendCommandError(title, errorDescription);
                Logger.LogWarning($"[{title}] {errorDescription}");
                return false;
            }
            if (sweetener.RequiredSweetness > fighter.Sweetness)
            {
                errorDescription = $"Fighter isn't sweet enough.";
                SendCommandError(title, errorDescription);
                Logger.LogWarning($"[{title}] {errorDescription}");
                return false;
            }
            // The choice must be listed on this sweetener and must also exist as a stored record.
            if (!sweetener.RewardChoices.Any(rc => rc.Id == Message.RewardChoiceId))
            {
                errorDescription = $"Invalid reward choice.";
                SendCommandError(title, errorDescription);
                Logger.LogWarning($"[{title}] {errorDescription}");
                return false;
            }
            rewardChoice = StorageService.Single<SweetenerRewardChoice>(Message.RewardChoiceId);
            if (rewardChoice == null)
            {
                errorDescription = "A valid reward choice is required!";
                SendCommandError(title, errorDescription);
                Logger.LogWarning($"[{title}] {errorDescription}");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Pending execution applies the same changes as a confirmed update.
        /// </summary>
        public override void ExecutePending()
        {
            ExecuteUpdate();
        }

        /// <summary>
        /// Uses the objects Validate loaded and does not check them again.
        /// </summary>
        public override void ExecuteUpdate()
        {
            sweetener.RewardChoiceId = rewardChoice.Id;
            sweetener.FighterId = fighter.Id;

            TreatfighterPlayerInventory inv = TargetPlayer.GetInventory();
            inv.DeductCandy(sweetener.RequiredCandy);
            inv.SpendCrystals(sweetener.CookCost);

            // A null result from GetApplicableGoody skips the goody; otherwise Use is called with
            // this sweetener.
            sweetener.GetApplicableGoody(inv)?.Use(sweetener);

            // ExecuteUndo compares StartBlock with the current block height, so only a cook
            // started in this block can be undone.
            sweetener.StartBlock = Chimaera.CurrentBlockHeight;
            sweetener.State = ActivityState.InProgress;
            sweetener.Save();

            fighter.Status = FighterStatus.Cooking;
            fighter.Save();

            Logger.Log($"[CookSweetener] Started to Cook Sweetener {sweetener.Name} to {fighter.Name} ({fighter.Id})");
        }

        /// <summary>
        /// Each failed check logs a warning and returns before anything is changed, so a partial
        /// undo cannot happen.
        /// </summary>
        public override void ExecuteUndo()
        {
            sweetener = StorageService.Single<SweetenerInstance>(Message.SweetenerId);
            if (sweetener == null || !TargetPlayer.Owns(sweetener))
            {
                // Here the fallback looks for InProgress instances, because a cooked instance is
                // no longer NeverStarted.
                List<SweetenerInstance> instances = StorageService.Load<SweetenerInstance>(s => s.SweetenerId == Message.BlueprintId &&
                    s.InventoryId == TargetPlayer.Id && s.State == ActivityState.InProgress).ToList();
                if (instances.Count > 0)
                {
                    sweetener = instances[instances.Count - 1]; // The newest one
                }
            }
            if (sweetener == null)
            {
                Logger.LogWarning($"[CookSweetener] Undo failed. Sweetener {Message.SweetenerId} not found");
                return;
            }
            // Undo is limited to cooks that started in the current block.
            if (sweetener.StartBlock != Chimaera.CurrentBlockHeight)
            {
                Logger.LogWarning($"[CookSweetener] Undo failed. Sweetener {sweetener.Id} not cooked this block.");
                return;
            }
            if (!TargetPlayer.Owns(sweetener))
            {
                Logger.LogWarning($"[CookSweetener] Undo failed. Sweetener {sweetener.Id} not owned by {TargetPlayer}");
                return;
            }
            if (sweetener.State != ActivityState.InProgress)
            {
                Logger.LogWarning($"[CookSweetener] Undo failed. Sweetener {sweetener.Id} not running {sweetener.State}");
                return;
            }
            // The instance must be cooking for the fighter named in the message, not for another
            // fighter.
            if (sweetener.FighterId != Message.FighterId)
            {
                Logger.LogWarning($"[CookSweetener] Undo failed. Sweetener {sweetener.Id} fighter mismatch {sweetener.FighterId} != {Message.FighterId}");
                return;
            }
            fighter = StorageService.Single<Fighter>(Message.FighterId);
            if (fighter == null || !TargetPlayer.Owns(fighter))
            {
                Logger.LogWarning($"[CookSweetener] Undo failed. Sweetener {sweetener.Id} fighter {Message.FighterId} not found or now owned by {TargetPlayer}");
                return;
            }
            // Refunds every candy entry by key and amount, then the crystal cost, and clears the
            // links that ExecuteUpdate set.
            sweetener.RequiredCandy.ForEach(kv => TargetPlayer.GetInventory().GrantCandy(kv.Key, kv.Value));
            sweetener.RewardChoiceId = 0;
            sweetener.FighterId = 0;
            TargetPlayer.AwardCrystals(sweetener.CookCost);
            if (sweetener.AppliedGoodyId != 0)
            {
                // Loaded with includeDeleted so a goody that is now soft-deleted can still be
                // found, restored and have its UseCount lowered by one.
                OwnedGoody goody = StorageService.Single<OwnedGoody>(sweetener.AppliedGoodyId, includeDeleted: true);
                if (goody.IsDeleted) goody.Restore();
                goody.UseCount--;
                goody.Save();
                sweetener.AppliedGoodyId = 0;
            }
            // Resetting to NeverStarted with StartBlock 0 lets this instance match Validate's
            // fallback query and be cooked again.
            sweetener.StartBlock = 0;
            sweetener.State = ActivityState.NeverStarted;
            sweetener.Save();

            // The fighter was Cooking; it becomes Available again.
            fighter.Status = FighterStatus.Available;
            fighter.Save();
            Logger.Log($"[CookSweetener] Undid {sweetener.Id} on {fighter.Id}");
        }
    }
}
