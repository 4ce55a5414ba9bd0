/*
 * Starts deconstructing a fighter whose id is the command message, and can take that start back
 * within the same block. Validate loads the fighter into a field. It rejects the command unless
 * the fighter exists, belongs to the target player, is Available and is not account bound.
 * ExecutePending and ExecuteUpdate both mark the fighter Deconstructing and insert an Active
 * Deconstruction stamped with the current block height. ExecuteUndo finds that record by fighter
 * id, checks ownership and the start block, then restores Available and destroys the record.
 */
namespace Treatfighter.Internal
{
    using System;
    using System.Linq;
    using ChimaeraPlatform;
    using ChimaeraPlatform.Models;
    using ChimaeraPlatform.Storage;
    using ChimaeraPlatform.Interfaces;
    using Treatfighter.Commands;
    using Treatfighter.Models;

    [CommandHandler(TreatfighterCommand.DeconstructFighter)]
    internal class DeconstructFighterCommand : BaseCommandHandler<int>
    {
        /// <summary>
        /// Set by Validate and read by ExecuteUpdate, so Validate must run first on the same
        /// instance; ExecuteUndo reloads it through the Deconstruction record instead.
        /// </summary>
        private Fighter fighter;

        public override bool Validate()
        {
            this.fighter = StorageService.Single<Fighter>(this.Message, includeDeleted: true);
            string name = "Deconstruct Fighter";
            string message = "Could not validate command.";
            if (this.fighter == null)
            {
                message = $"Fighter doesn't exist {this.Message}.";
                SendCommandError(name, message);
                Logger.LogWarning($"[{name}] {message}");
                return false;
            }

            if (!this.TargetPlayer.Owns(this.fighter))
            {
                message = $"{this.TargetPlayer.Id} doesn't own {this.fighter}.";
                SendCommandError(name, message);
                Logger.LogWarning($"[{name}] {message}");
                return false;
            }

            // Only an Available fighter passes, so a fighter already marked Deconstructing by an
            // earlier command is rejected here rather than deconstructed twice.
            if (this.fighter.Status != FighterStatus.Available)
            {
                message = $"{this.fighter} is not available. {this.fighter.Status}.";
                SendCommandError(name, message);
                Logger.LogWarning($"[{name}] {message}");
                return false;
            }

            if (this.fighter.IsAccountBound)
            {
                message = $"{this.fighter} is account bound. {this.fighter.Status}.";
                SendCommandError(name, message);
                Logger.LogWarning($"[{name}] {message}");
                return false;
            }

            return true;
        }

        public override void ExecutePending()
        {
            // Pending and confirmed execution make the same change, so the status and record
            // appear as soon as the command is pending.
            this.ExecuteUpdate();
        }

        public override void ExecuteUpdate()
        {
            // The fighter leaves Available before the record is inserted; ExecuteUndo relies on
            // setting it back to Available to make it usable again.
            fighter.Status = FighterStatus.Deconstructing;
            this.fighter.Save();
            new Deconstruction
            {
                FighterId = this.fighter.Id,
                InventoryId = TargetPlayer.Id,
                StartBlock = Chimaera.CurrentBlockHeight,
                State = ActivityState.Active,
            }.Insert();
            Logger.Log($"[DeconstructFighter] Deconstructing {this.fighter}!");
        }

        public override void ExecuteUndo()
        {
            // The message is the fighter id, so the Deconstruction is found by its FighterId
            // rather than by its own id.
            var deconstruction = StorageService.Single<Deconstruction>(d => d.FighterId == this.Message, includeDeleted: true);
            if (deconstruction == null)
            {
                Logger.LogWarning($"[DeconstructFighter] Undo failed. Deconstruction for {this.Message} not found");
                return;
            }

            this.fighter = deconstruction.Fighter;
            if (this.fighter == null)
            {
                Logger.LogWarning($"[DeconstructFighter] Undo failed. Fighter {deconstruction.FighterId} not found");
                return;
            }

            if (!this.TargetPlayer.Owns(this.fighter))
            {
                Logger.LogWarning($"[DeconstructFighter] Undo failed. Fighter {deconstruction.FighterId} not owned by {this.TargetPlayer}");
                return;
            }

            // Example: started at block 100, an undo at block 100 proceeds, while one at block 101
            // only logs and returns, leaving the fighter Deconstructing.
            if (deconstruction.StartBlock != Chimaera.CurrentBlockHeight)
            {
                Logger.LogWarning($"[DeconstructFighter] Undo failed. Deconstruction not started this block.");
                return;
            }

            // Reverses ExecuteUpdate: status back to Available and saved, then the Deconstruction
            // record destroyed.
            fighter.Status = FighterStatus.Available;
            this.fighter.Save();
            deconstruction.Destroy();
            Logger.Log($"[DeconstructFighter] Undid deconstruction {deconstruction.Id} of {this.fighter.Id}");
        }
    }
}
