using ChimaeraPlatform.Models;
using ChimaeraPlatform.Storage;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace ChimaeraPlatform.Internal
{
    /// <summary>
    /// Handler for partial commands received from the Chimaera transport system.
    /// </summary>
    [CommandHandler(ChimaeraCommand.PartialCommand)]
    public class PartialCommandHandler : BaseCommandHandler<PartialCommand>
    {
        /// <summary>
        /// Stored parts for this player, ordered from largest Remain down to smallest, which is the
        /// order they are joined in.
        /// </summary>
        private List<PartialCommand> partialCommands;

        /// <summary>
        /// Validate this command.
        /// </summary>
        public override bool Validate()
        {
            // Pending submissions skip the ordering check, since nothing has been stored yet.
            if (Command.IsPending)
                return true;

            partialCommands = StorageService.Load<PartialCommand>(c => c.PlayerId == TargetPlayer.Id).OrderByDescending(c => c.Remain).ToList();

            if (partialCommands.Count == 0)
                return true;

            // Parts count down to zero, so each new part must have a smaller Remain than the last
            // one stored. For example, with 3 and 2 stored, 1 is accepted, but a second 2 drops
            // every stored part.
            if (partialCommands[partialCommands.Count - 1].Remain <= Message.Remain)
            {
                Logger.LogWarning("[PartialCommand] Incomplete or out of order message received!");
                partialCommands.ForEach(m => StorageService.Delete<PartialCommand>(m));
                return false;
            }

            return true;
        }

        public override void ExecutePending()
        {
            //not nessesary
        }

        /// <summary>
        /// Updates the target player with the provided update from chimaera.
        /// </summary>
        public override void ExecuteUpdate()
        {
            // Remain zero marks the final part, which joins the stored parts with itself and runs
            // the result as one command.
            if (Message.Remain == 0)
            {
                string data = "";

                foreach (var pc in partialCommands)
                {
                    data += pc.Data;
                    // Stored parts are deleted as they are joined, so they can be restored if the
                    // block is undone.
                    pc.Delete();
                }

                data += Message.Data;
                //Game operations are json
                //We can't write " into the chain, so any JSON we submit as
                //ops needs its double quotes replaced with pipes
                data = data.Replace('|', '"');

                try
                {
                    Command command = JsonConvert.DeserializeObject<Command>(data, CommandBuilder.SerializerSettings);
                    Logger.Log($"[Chimaera] Processing Large Name Update for {TargetPlayer.Name}: {data}");
                    // The joined command runs through the executer at index zero, which applies
                    // the usual validation and transaction handling.
                    CommandExecuter.ExecuteUpdate(TargetPlayer, command, 0);

                }
                catch (System.Exception e)
                {
                    //we can't stop the game over a bad game update, just ignore it
                    Logger.LogWarning($"[Chimaera] Skipping malformed Name Update for {TargetPlayer.Name}. Reason: {e.Message}\nStacktrace: {e.StackTrace}\nJSON: {data}");
                }

            }
            else
            {
                // Parts that are not final are stored under the sender so the final part can find
                // them.
                Message.PlayerId = TargetPlayer.Id;
                StorageService.Insert<PartialCommand>(Message);
            }
        }

        /// <summary>
        /// Executes the provided update from Chimaera in reverse.
        /// </summary>
        public override void ExecuteUndo()
        {
            if (Message.Remain == 0)
            {
                // Only the parts deleted at the current block height are restored, which are the
                // ones joined when this block was applied.
                partialCommands = StorageService.Load<PartialCommand>(c => c.PlayerId == TargetPlayer.Id && c.DeletedHeight == Chimaera.CurrentBlockHeight, true).OrderByDescending(c => c.Remain).ToList();
                string data = "";

                foreach (var pc in partialCommands)
                {
                    data += pc.Data;

                    //can't delete *and* restore in the same cycle
                    pc.Restore();
                }

                data += Message.Data;
                //Game operations are json
                //We can't write " into the chain, so any JSON we submit as
                //ops needs its double quotes replaced with pipes
                data = data.Replace('|', '"');

                try
                {
                    Command command = JsonConvert.DeserializeObject<Command>(data, CommandBuilder.SerializerSettings);
                    Logger.Log($"[Chimaera] Undoing Large Name Update for {TargetPlayer.Name}: {data}");
                    // The inner command is undone first, then its parts are stored again so
                    // earlier parts can be undone in turn.
                    CommandExecuter.ExecuteUndo(TargetPlayer, command, 0);

                }
                catch (System.Exception e)
                {
                    //we can't stop the game over a bad game update, just ignore it
                    Logger.LogWarning($"[Chimaera] Skipping undo of malformed Name Update for {TargetPlayer.Name}. Reason: {e.Message}\nStacktrace: {e.StackTrace}\nJSON: {data}");
                }
            }
            else
            {
                //we can't restore what we just deleted!
                StorageService.Single<PartialCommand>(c => c.PlayerId == TargetPlayer.Id && c.Remain == Message.Remain && c.Data == Message.Data).Destroy();
            }
        }
    }

}
