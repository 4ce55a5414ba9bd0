/*
 * Saves a single configuration entry when the sender holds ConfigAdmin. Undo works by key. It
 * destroys every stored row with the message's key, then restores the rows with that key that were
 * marked deleted at the current block height.
 */
using ChimaeraPlatform.Models;
using ChimaeraPlatform.Storage;
using System.Collections.Generic;

namespace ChimaeraPlatform.Internal
{
    /// <summary>
    /// Handler to update a game value at runtime
    /// </summary>
    [CommandHandler(ChimaeraCommand.UpdateConfigurationValue)]
    class UpdateConfigurationValueCommand : BaseCommandHandler<ChimaeraGameConfiguration>
    {
        public override bool Validate()
        {
            if (!TargetPlayer.HasRole(PlayerRoles.ConfigAdmin))
            {
                Logger.LogWarning("[UpdateConfigurationValue] " + TargetPlayer.Name + " does not have permission to do this.");
                return false;
            }
            return true;
        }

        public override void ExecutePending()
        {
            //not nessesary
        }

        public override void ExecuteUpdate()
        {
            ChimaeraGameConfiguration.Update(Message);
            Logger.Log("[AdminCommands] Updated configuration " + Message.Key);
        }

        public override void ExecuteUndo()
        {
            IEnumerable<ChimaeraGameConfiguration> conf = StorageService.Load<ChimaeraGameConfiguration>(gc => gc.Key == Message.Key);
            conf.DestroyAll();

            // The second argument makes Load include deleted rows. Without it, the rows to restore
            // would not be found.
            conf = StorageService.Load<ChimaeraGameConfiguration>(gc => gc.Key == Message.Key && gc.DeletedHeight == Chimaera.CurrentBlockHeight, true);
            conf.RestoreAll();
        }

    }
}
