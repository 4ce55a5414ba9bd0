using ChimaeraWrapper.Data.Interfaces;
using SQLite;

namespace ChimaeraPlatform.Models
{
    /// <summary>
    /// Records that the name update of a transaction was applied, keyed by the transaction id. The
    /// row counts as deleted from the height it was applied at, so pruning removes it with the rest
    /// of that block's history.
    /// </summary>
    [Table("ProcessedNameUpdates")]
    public class ProcessedNameUpdate : BaseTable<string>
    {
        public static ProcessedNameUpdate FromNameUpdate(IChimaeraName update)
        {
            if (string.IsNullOrEmpty(update?.Txid)) return null;
            return new ProcessedNameUpdate { Id = update.Txid, DeletedHeight = Chimaera.CurrentBlockHeight };
        }
    }
}
