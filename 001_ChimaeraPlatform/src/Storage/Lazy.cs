using System;

namespace ChimaeraPlatform.Storage
{
    /// <summary>
    /// A value built on first use that can be disposed and built again on the next use.
    /// </summary>
    internal class Lazy<T> where T : class
    {
        private readonly Func<T> factory;
        private readonly object gate = new object();
        private T value;

        internal Lazy(Func<T> factory)
        {
            this.factory = factory;
        }

        internal bool HasValue => value != null;

        internal T Value
        {
            get
            {
                lock (gate) return value ?? (value = factory());
            }
        }

        internal void Dispose()
        {
            lock (gate)
            {
                (value as IDisposable)?.Dispose();
                value = null;
            }
        }
    }

    public static class SQLiteConnectionExtensions
    {
        /// <summary>
        /// Removes the rows of T that were deleted below the given height.
        /// </summary>
        public static void Destroy<T>(this SQLite.SQLiteConnection connection, int height) where T : IStorable
        {
            var table = connection.GetMapping<T>().TableName;
            connection.Execute($"delete from \"{table}\" where DeletedHeight > 0 and DeletedHeight < ?", height);
        }
    }
}
