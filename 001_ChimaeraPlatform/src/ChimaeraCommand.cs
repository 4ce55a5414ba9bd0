namespace ChimaeraPlatform
{
    /// <summary>
    /// An enumeration of a type of request made by Chimaera.
    /// </summary>
    public enum ChimaeraCommand
    {
        #region Built In

        /// <summary>
        /// Built-in commands use negative numbers, which leaves zero and the positive numbers free
        /// for game commands.
        /// </summary>
        PartialCommand = -1,

        #endregion


        #region 

        TransmitAdminMessage = -2,

        #endregion

        #region User Roles

        GrantRole = -3,

        RevokeRole = -4,

        #endregion

        #region Configuration

        UpdateConfigurationValue = -5,

        DeleteConfigurationValue = -6,

        UpdateConfigurationListValue = -7,

        #endregion
        /// <summary>
        /// Handlers are found by these values, so changing one changes how commands already on the
        /// chain are read.
        /// </summary>
        UpdateMinimumGameVersion = -8
    }
}
