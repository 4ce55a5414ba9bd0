using System.Collections.Generic;
using ChimaeraPlatform.Storage;
using ChimaeraPlatform.Models;

namespace ChimaeraPlatform.Internal
{
    /// <summary>
    /// Handler to delete configuration values at runtime   
    /// </summary>
    [CommandHandler(ChimaeraCommand.DeleteConfigurationValue)]
    class DeleteConfigurationValueCommand : BaseCommandHandler<string>
    {
        /// <summary>
        /// Set by Validate and read by ExecuteUpdate, which relies on Validate having run on this
        /// instance.
        /// </summary>
        IEnumerable<ChimaeraGameConfiguration> value;

        public override bool Validate()
        {
            if (!TargetPlayer.HasRole(PlayerRoles.ConfigAdmin))
            {
                Logger.LogWarning($"[DeleteConfigurationValue] {TargetPlayer.Name} does not have permission to do this.");
                return false;
            }

            value = StorageService.Load<ChimaeraGameConfiguration>(b => b.Key == this.Message);
            // This only catches a null result; an empty match set passes and the delete does
            // nothing.
            if (value == null)
            {
                Logger.LogWarning($"[DeleteConfigurationValue] No config found with key: {Message}");
                return false;
            }
            return true;
        }

        public override void ExecutePending()
        {
            // not nessesary
        }

        public override void ExecuteUpdate()
        {
            value.DeleteAll();
            Logger.Log($"[DeleteConfigurationValue] Deleted config {this.Message}");
        }

        public override void ExecuteUndo()
        {
            // The second argument includes deleted records, so the rows removed by the update can
            // be found and restored; rows deleted at other heights stay deleted.
            value = StorageService.Load<ChimaeraGameConfiguration>(b => b.Key == this.Message && b.DeletedHeight == Chimaera.CurrentBlockHeight, true);
            value.RestoreAll();
        }
    }
}
