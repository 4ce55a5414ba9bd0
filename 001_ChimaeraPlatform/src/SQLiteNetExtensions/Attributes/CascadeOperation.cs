using System;

namespace SQLiteNetExtensions.Attributes
{
    /// <summary>
    ///     Represents available CRUD operations with cascade support
    /// </summary>
    [Flags]
    public enum CascadeOperation
    {
        /// <summary>
        ///     No operations, meaning no cascade either
        /// </summary>
        None = 0x00,

        /// <summary>
        ///     Read operation
        /// </summary>
        CascadeRead = 0x2,

        /// <summary>
        ///     Insert operation
        /// </summary>
        CascadeInsert = 0x4,

        /// <summary>
        ///     Deletion operation
        /// </summary>
        CascadeDelete = 0x8,

        /// <summary>
        ///     All operations, meaning reading, insertion and deletion
        /// </summary>
        All = CascadeRead | CascadeInsert | CascadeDelete
    }
}
