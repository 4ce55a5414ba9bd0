/*
 * Sets the minimum required game version on the first stored PersistentGameState row, and only for
 * senders holding Administrator.
 */
using ChimaeraPlatform.Models;
using ChimaeraPlatform.Storage;
using System.Linq;

namespace ChimaeraPlatform.Internal
{
    [CommandHandler(ChimaeraCommand.UpdateMinimumGameVersion)]
    public class UpdateMinimumGameVersionHandler : BaseCommandHandler<int>
    {
        public override bool Validate()
        {
            return TargetPlayer.HasRole(PlayerRoles.Administrator);
        }

        public override void ExecutePending()
        {
            //not nessesary
        }

        public override void ExecuteUpdate()
        {
            // Takes the first row returned.
            var state = StorageService.Load<PersistentGameState>().FirstOrDefault();
            state.MinimumRequiredGameVersion = this.Message;
            StorageService.Save<PersistentGameState>(state);
        }

        public override void ExecuteUndo()
        {
            var state = StorageService.Load<PersistentGameState>().FirstOrDefault();
            // Undo stores one below the message value: undoing a set to 7 stores 6.
            state.MinimumRequiredGameVersion = this.Message - 1;
            StorageService.Save<PersistentGameState>(state);
        }
    }
}
