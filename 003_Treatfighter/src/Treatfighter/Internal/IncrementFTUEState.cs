/*
 * Moves a player's onboarding (FTUE) state by a signed step carried in the message. Validate
 * fetches the target player's inventory and caches it. It rejects any step that would leave the
 * state outside Intro..Completed. ExecutePending and ExecuteUpdate add the step and save.
 * ExecuteUndo fetches the inventory again and subtracts the step.
 */
namespace Treatfighter.Internal
{
    using TreatFighterCalculator.Commands;
    using ChimaeraPlatform;
    using TreatFighterCalculator;
    using ChimaeraPlatform.Models;
    using Treatfighter.Commands;
    using Treatfighter.Models;
    using ChimaeraPlatform.Storage;

    /// <summary>
    /// Moves a player's onboarding state forward or back by the message amount.
    /// </summary>
    [CommandHandler(TreatfighterCommand.IncrementFTUEState)]
    internal class IncrementFTUEState : BaseCommandHandler<int>
    {
        /// <summary>
        /// Cached by Validate for ExecuteUpdate; ExecuteUndo fetches it again and does not depend
        /// on this value.
        /// </summary>
        private TreatfighterPlayerInventory inventory;

        public override bool Validate()
        {
            string name = "Increment FTUE State";
            string message = "Could not validate command.";

            inventory = TargetPlayer.GetInventory();
            // Steps go either way; the result may not leave Intro..Completed.
            if (inventory.FTUEState + Message < FTUEState.Intro || inventory.FTUEState + Message > FTUEState.Completed)
            {
                message = $"Invalid state {inventory.FTUEState} {Message}";
                SendCommandError(name, message);
                Logger.LogWarning($"[{name}] {message}");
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
            // The enum and the int step add directly; a negative message moves the state
            // backwards.
            inventory.FTUEState += Message;
            inventory.Save();
            Logger.Log($"[UpdateFTUEState] Updated state to {inventory.FTUEState} for {TargetPlayer.Id}");
        }

        public override void ExecuteUndo()
        {
            string name = "Undo Increment FTUE State";
            string message = "Could not validate command.";

            inventory = TargetPlayer.GetInventory();
            // Undo checks only the lower bound. Example: with the state one step past Intro and a
            // message of 2, the subtraction would go below Intro, so the undo is refused and
            // nothing changes.
            if (inventory.FTUEState - Message < FTUEState.Intro)
            {
                message = $"Invalid state {inventory.FTUEState} {Message}";
                SendCommandError(name, message);
                Logger.LogWarning($"[{name}] {message}");
                return;
            }

            inventory.FTUEState -= Message;
            inventory.Save();
            Logger.Log($"[UpdateFTUEState] Undid state to {inventory.FTUEState} for {TargetPlayer.Id}");
        }
    }
}
