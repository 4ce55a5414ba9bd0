namespace ChimaeraPlatform.Interfaces
{
    /// <summary>
    /// The operating systems the platform can run on.
    /// </summary>
    public enum ApplicationPlatform
    {
        /// <summary>
        /// Supported host operating systems.
        /// </summary>
        Windows,
        MacOS,
        Linux
    }
}
