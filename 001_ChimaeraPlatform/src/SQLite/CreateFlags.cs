namespace SQLite
{
    /// <summary>
    /// Flags combine by bitwise OR; AllImplicit equals ImplicitPK | ImplicitIndex (0x001 | 0x002 =
    /// 0x003). AutoIncPK only takes effect with a primary key, whether declared by attribute or
    /// deduced by ImplicitPK.
    /// </summary>
    [System.Flags]
    public enum CreateFlags
    {
        /// <summary>
        ///     Use the default creation options.
        /// </summary>
        None = 0x000,
        /// <summary>
        ///     Create a primary key index for a property called 'Id' (case-insensitive) or one named '&lt;ClassName&gt;Id'.
        /// </summary>
        ImplicitPK = 0x001,
        /// <summary>
        ///     Create an index for all properties whose name ends with 'Id' (case insensitive).
        /// </summary>
        ImplicitIndex = 0x002,
        /// <summary>
        ///     Create an index for all properties whose name ends with 'Id' (case insensitive) or create a PK property as with <see cref="CreateFlags.ImplicitPK"/>.
        /// </summary>
        AllImplicit = 0x003,
        /// <summary>
        ///     Ensure that the primary key property (decorated with <see cref="PrimaryKeyAttribute"/> or deduced by <see cref="ImplicitPK"/> or <see cref="AllImplicit"/>) is auto-incremented.
        /// </summary>
        AutoIncPK = 0x004
    }
}
