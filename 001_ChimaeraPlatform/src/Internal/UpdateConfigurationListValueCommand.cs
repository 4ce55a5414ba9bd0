/*
 * Saves a list of configuration entries when the sender holds ConfigAdmin. The first entry's key
 * serves two purposes: it is logged after the update, and it is the only key the undo works on. An
 * empty list uses "unknown" for both.
 */
using ChimaeraPlatform.Models;
using ChimaeraPlatform.Storage;
using System.Collections.Generic;
using System.Linq;

namespace ChimaeraPlatform.Internal
{
    /// <summary>
    /// Handler to save a list of values as a configuration at runtime   
    /// </summary>
    [CommandHandler(ChimaeraCommand.UpdateConfigurationListValue)]
    class UpdateConfigurationListValueCommand : BaseCommandHandler<List<ChimaeraGameConfiguration>>
    {
        public override bool Validate()
        {
            if (!TargetPlayer.HasRole(PlayerRoles.ConfigAdmin))
            {
                Logger.LogWarning($"[UpdateConfigurationListValue] {TargetPlayer.Name} does not have permission to do this.");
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
            ChimaeraGameConfiguration.Update(Message);
            string key = "unknown";
            // The key is used only in the log line.
            if (Message.Count() > 0)
                key = Message[0].Key;
            Logger.Log("[AdminCommands] Updated configuration " + key);
        }

        public override void ExecuteUndo()
        {
            string key = "unknown";
            if (Message.Count() > 0)
                key = Message[0].Key;

            // Undo destroys the rows currently stored under the key, then restores the rows with
            // that key whose DeletedHeight equals the current block height. Example: an update at
            // height 500 is reverted by restoring the rows deleted at 500.
            IEnumerable<ChimaeraGameConfiguration> conf = StorageService.Load<ChimaeraGameConfiguration>(g => g.Key == key);
            conf.DestroyAll();

            conf = StorageService.Load<ChimaeraGameConfiguration>(g => g.Key == key && g.DeletedHeight == Chimaera.CurrentBlockHeight, true);
            conf.RestoreAll();
        }
    }
}
