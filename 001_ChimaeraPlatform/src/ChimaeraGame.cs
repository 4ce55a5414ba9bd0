/*
 * Base for a game with typed state S; the platform calls its storage hooks with an SQLite
 * connection. CreateOrMigrateTables creates the platform's own tables, and DestroyRowsOlderThan
 * prunes them by height. An override that skips the base call leaves these tables uncreated or
 * unpruned. The lifecycle and block hooks do nothing by default.
 */
using BitcoinWrapper.Data;
using ChimaeraPlatform.Storage;
using ChimaeraPlatform.Models;
using ChimaeraPlatform.Interfaces;

using SQLite;

namespace ChimaeraPlatform
{
    public abstract class ChimaeraGame<S> : IChimaeraGame<S>, IChimaeraGame, IStorageServiceInitializer where S : IChimaeraGameState
    {
        public IChimaeraGameConfiguration Configuration => Chimaera.GameConfiguration;
        public S State { get; protected set; }
        public virtual void Start(bool willTransport) { }
        public virtual void Stop() { }
        public virtual void CreateOrMigrateTables(SQLiteConnection storageService)
        {
            storageService.CreateTable<ChimaeraPlayer>();
            storageService.CreateTable<PersistentGameState>();
            storageService.CreateTable<ChimaeraGameConfiguration>();

            storageService.CreateTable<PartialCommand>();
            storageService.CreateTable<ProcessedNameUpdate>();
            storageService.CreateTable<QueuedCommand>();
            storageService.CreateTable<ProcessedBlock>();
        }
        public virtual void UpdatePendingSequences(SQLiteConnection storageService) { }
        public virtual void InitializeStorageService(SQLiteConnection storageService) { }
        /// <summary>
        /// ChimaeraPlayer and PersistentGameState are created but not pruned here, so their rows
        /// survive any height cut.
        /// </summary>
        public virtual void DestroyRowsOlderThan(int height, SQLiteConnection storageService)
        {
            storageService.Destroy<ChimaeraGameConfiguration>(height);

            storageService.Destroy<PartialCommand>(height);
            storageService.Destroy<ProcessedNameUpdate>(height);
            storageService.Destroy<QueuedCommand>(height);
            storageService.Destroy<ProcessedBlock>(height);
        }
        public virtual void ProcessActivities(Block block) { }
        public virtual void ReverseActivities(Block block) { }
        /// <summary>
        /// The explicit interface member exposes State as the untyped interface through a cast,
        /// which holds because S is constrained to IChimaeraGameState.
        /// </summary>
        IChimaeraGameState IChimaeraGame.State => (IChimaeraGameState)State;
    }
}
