using SQLite;

namespace ChimaeraPlatform.Models
{
    /// <summary>
    /// The platform's own state, kept in the single row with Id 1.
    /// </summary>
    [Table("PersistentGameState")]
    public class PersistentGameState : AutoIncrementedTable
    {
        public int LastProcessedBlockHeight { get; set; }

        public string SelectedChimaeraName { get; set; }

        public int MinimumRequiredGameVersion { get; set; }
    }

    /// <summary>
    /// A processed block, keyed by its height, linked to its neighbours by hash.
    /// </summary>
    [Table("ProcessedBlocks")]
    public class ProcessedBlock : BaseTable<int>
    {
        public string Hash { get; set; }

        public string PreviousBlockHash { get; set; }

        public string NextHash { get; set; }
    }
}
