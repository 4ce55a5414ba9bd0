/*
 * Applies a role revocation, the mirror of the grant handler. It requires RoleAdmin from the
 * sender, an existing named player and a role set without the RoleAdmin bit. ExecuteUpdate revokes
 * the role and saves through the player cached by Validate. ExecuteUndo reloads the player by
 * name, because Validate is skipped during a reorganization, and grants the role back.
 */
using ChimaeraPlatform.Models;
using ChimaeraPlatform.Storage;
using System.Linq;
using Newtonsoft.Json;

namespace ChimaeraPlatform.Internal
{
    /// <summary>
    /// Undoes the grant of a role to a target player.
    /// </summary>
    [CommandHandler(ChimaeraCommand.RevokeRole)]
    public class RevokeRoleHandler : BaseCommandHandler<RoleChange>
    {
        private ChimaeraPlayer player;

        public override bool Validate()
        {
            if (!TargetPlayer.HasRole(PlayerRoles.RoleAdmin))
            {
                Logger.LogWarning($"[RevokeRole] {TargetPlayer.Name} is not authorized to run this command!");
                return false;
            }

            player = StorageService.Single<ChimaeraPlayer>(Message.Name);

            if (player == null)
            {
                Logger.LogWarning($"[RevokeRole] {Message.Name} does not exist!");
                return false;
            }

            // Any combination containing the RoleAdmin bit is refused, so RoleAdmin can never be
            // revoked through this command.
            if ((Message.Role & PlayerRoles.RoleAdmin) != 0)
            {
                Logger.LogWarning($"[RevokeRole] {Message.Role} can't be RoleAdmin.");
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
            player.RevokeRole(Message.Role);
            StorageService.Save<ChimaeraPlayer>(player);
            Logger.Log($"[RevokeRole] {Message.Role} revoked on {player.Name} by {TargetPlayer.Name}");
        }

        public override void ExecuteUndo()
        {
            // Loaded by name because the cached field is unset when validation was skipped.
            player = StorageService.Single<ChimaeraPlayer>(Message.Name);
            player.GrantRole(Message.Role);
            StorageService.Save<ChimaeraPlayer>(player);
        }
    }
}
