/*
 * Bit flags for opening an SQLite connection, combined by bitwise OR.
 */
namespace SQLite
{
    [System.Flags]
    public enum SQLiteOpenFlags
    {
        ReadOnly = 0x00000001,
        ReadWrite = 0x00000002,
        Create = 0x00000004,
        NoMutex = 0x00008000,
        FullMutex = 0x00010000,
        SharedCache = 0x00020000,
        PrivateCache = 0x00040000,
        ProtectionComplete		= 0x00100000, 
        ProtectionCompleteUnlessOpen = 0x00200000,
        /// <summary>
        /// Equals ProtectionComplete | ProtectionCompleteUnlessOpen bitwise, so HasFlag checks
        /// match both.
        /// </summary>
        ProtectionCompleteUntilFirstUserAuthentication = 0x00300000,
        ProtectionNone = 0x00400000
    }
}
