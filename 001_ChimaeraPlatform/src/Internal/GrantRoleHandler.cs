/*
 * Carries a role change serialized with short JSON keys and applies it as a role grant. Validate
 * requires the sender to hold RoleAdmin, the named player to exist and the requested roles to
 * exclude RoleAdmin. It caches the target player for ExecuteUpdate, which grants the role and
 * saves the player. ExecuteUndo reloads the player itself, because during a reorganization the
 * executer skips Validate and the cached field is never set, and then revokes the same role.
 */
using ChimaeraPlatform.Models;
using ChimaeraPlatform.Storage;
using System.Linq;
using Newtonsoft.Json;

namespace ChimaeraPlatform.Internal
{
    /// <summary>
    /// Used to hold information about a requested Role grant or revocation.
    /// </summary>
    public struct RoleChange
    {
        [JsonProperty(PropertyName = "n")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "r")]
        public PlayerRoles Role { get; set; }
    }

    /// <summary>
    /// Grants a role to a target player.
    /// </summary>
    [CommandHandler(ChimaeraCommand.GrantRole)]
    public class GrantRoleHandler : BaseCommandHandler<RoleChange>
    {
        /// <summary>
        /// Set only by Validate, so it is null whenever validation did not run.
        /// </summary>
        private ChimaeraPlayer player;

        public override bool Validate()
        {
            if (!TargetPlayer.HasRole(PlayerRoles.RoleAdmin))
            {
                Logger.LogWarning($"[GrantRole] {TargetPlayer.Name} is not authorized to run this command!");
                return false;
            }

            player = StorageService.Single<ChimaeraPlayer>(Message.Name);

            if (player == null)
            {
                Logger.LogWarning($"[GrantRole] {Message.Name} does not exist!");
                return false;
            }

            // Role is tested as a bit set, so any combination that includes RoleAdmin is refused,
            // not only RoleAdmin on its own.
            if ((Message.Role & PlayerRoles.RoleAdmin) != 0)
            {
                Logger.LogWarning($"[GrantRole] {Message.Role} can't be RoleAdmin.");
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
            player.GrantRole(Message.Role);
            StorageService.Save<ChimaeraPlayer>(player);
            // TargetPlayer is the sender of the command, while player is the one receiving the
            // role.
            Logger.Log($"[GrantRole] {Message.Role} granted to {player.Name} by {TargetPlayer.Name}");
        }

        public override void ExecuteUndo()
        {
            // Loaded by name here, since Validate does not run during a reorganization.
            player = StorageService.Single<ChimaeraPlayer>(Message.Name);
            player.RevokeRole(this.Message.Role);
            StorageService.Save<ChimaeraPlayer>(player);
        }
    }
}
