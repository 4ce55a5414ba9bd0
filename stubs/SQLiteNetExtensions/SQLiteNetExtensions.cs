// Stand-in for the SQLite-Net Extensions library: the foreign key attribute and the child read that the platform calls.
using System;
using SQLite;

namespace SQLiteNetExtensions.Attributes
{
    /// <summary>Marks a column that refers to the primary key of another table; the column is indexed.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ForeignKeyAttribute : IndexedAttribute
    {
        public ForeignKeyAttribute(Type foreignType) { ForeignType = foreignType; }

        public Type ForeignType { get; }
    }
}

namespace SQLiteNetExtensions.Extensions
{
    public static class ReadOperations
    {
        public static bool EnableRuntimeAssertions = true;

        /// <summary>
        /// Loads the relationship properties of an element. This stand-in has no relationship
        /// attributes (the project declares none), so an element has no children to load.
        /// </summary>
        public static void GetChildren<T>(this SQLiteConnection conn, T element, bool recursive = false)
        {
        }
    }
}
