namespace SQLiteNetExtensions.Extensions
{
    /// <summary>
    ///     Describes the container type that holds the relationship
    /// </summary>
    public enum EnclosedType
    {
        /// <summary>
        ///     There is no container
        /// </summary>
        None,

        /// <summary>
        ///     The relationship is inside an Array container
        /// </summary>
        Array,

        /// <summary>
        ///     The relationship is inside a List container
        /// </summary>
        List,

        /// <summary>
        ///     The relationship is inside an ObservableCollection container
        /// </summary>
        ObservableCollection
    }
}
