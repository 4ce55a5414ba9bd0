using ChimaeraPlatform.Storage;
using Newtonsoft.Json;
using SQLite;

namespace ChimaeraPlatform.Models
{
    /// <summary>
    /// A storable row keyed by Id. A row is soft deleted by recording the height it was deleted at.
    /// </summary>
    public abstract class BaseTable<TKey> : IStorable
    {
        [PrimaryKey]
        public virtual TKey Id { get; set; }

        [JsonIgnore]
        public int DeletedHeight { get; set; }

        [Ignore, JsonIgnore]
        public bool IsDeleted => DeletedHeight > 0;

        /// <summary>
        /// Set on every load from the pending database; it is not stored.
        /// </summary>
        [Ignore, JsonIgnore]
        public bool IsPending { get; set; }

        public object GetId() => Id;
    }

    /// <summary>
    /// A storable row whose integer Id is assigned by the database on insert.
    /// </summary>
    public abstract class AutoIncrementedTable : BaseTable<int>
    {
        [PrimaryKey, AutoIncrement]
        public override int Id { get; set; }
    }
}
