using SQLite;

namespace ChimaeraPlatform.Models
{
    /// <summary>
    /// A player, keyed by the full name it plays under (for example "p/alice"), with its roles.
    /// </summary>
    [Table("ChimaeraPlayers")]
    public class ChimaeraPlayer : BaseTable<string>
    {
        public PlayerRoles Roles { get; set; }

        [Ignore]
        public string Name => Id;

        /// <summary>
        /// The player of the selected name.
        /// </summary>
        public static ChimaeraPlayer Current => Chimaera.CurrentPlayer;

        public bool HasRole(PlayerRoles role) => (Roles & role) != 0;

        public void GrantRole(PlayerRoles role) => Roles |= role;

        public void RevokeRole(PlayerRoles role) => Roles &= ~role;

        public override string ToString() => $"ChimaeraPlayer {Id} ({Roles})";
    }
}
