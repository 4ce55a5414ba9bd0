using ChimaeraPlatform.Models;

namespace ChimaeraPlatform.Internal
{
    /// <summary>
    /// Handles an admin message being transmitted to the server.
    /// </summary>
    [CommandHandler(ChimaeraCommand.TransmitAdminMessage)]
    public class AdminMessageHandler : BaseCommandHandler<string>
    {

        /// <summary>
        /// Only ContentAdmin holders may send admin messages.
        /// </summary>
        public override bool Validate()
        {
            return TargetPlayer.HasRole(PlayerRoles.ContentAdmin);
        }

        public override void ExecutePending()
        {
            // not nessesary
        }

        public override void ExecuteUpdate()
        {
            Logger.Log(Message);
            Chimaera.HandleAdminMessage(Message);
        }

        /// <summary>
        /// An admin message cannot be taken back, so undo does nothing.
        /// </summary>
        public override void ExecuteUndo()
        {
            // not nessesary
        }
    }
}
