namespace ChimaeraPlatform.Models
{
    /// <summary>
    /// Bit flags combined with OR; Administrator is 1 | 2 | 4 | 8 = 15. Player is 0, so test roles
    /// with (roles &amp; role) != 0, as HasFlag(Player) is always true.
    /// </summary>
    public enum PlayerRoles
    {
        /// <summary>
        /// Administrative capabilities reserved for Role Admins.
        /// </summary>
        RoleAdmin = 1 << 0,
        /// <summary>
        /// Administrative capabilities reserved for Content Admins.
        /// </summary>
        ContentAdmin = 1 << 1,
        /// <summary>
        /// Administrative capabilities reserved by the Chimaera Core for Configuration Admins.
        /// </summary>
        ConfigAdmin = 1 << 2,
        /// <summary>
        /// Administrative capabilities reserved for Exchange Admins.
        /// </summary>
        ExchangeAdmin = 1 << 3,
        /// <summary>
        /// Gives the player all roles.
        /// </summary>
        Administrator = RoleAdmin | ContentAdmin | ConfigAdmin | ExchangeAdmin,
        /// <summary>
        /// Default player role. Gives no capabilities.
        /// </summary>
        Player = 0,

        // The game's names for the roles.
        PrizeAuthor = ContentAdmin,
        TreatfighterAdmin = ContentAdmin,
        Admin = ContentAdmin,
        Master = Administrator,
        GameAdministrator = Administrator,
    }
}
