/*
 * Declares steps taking an SQLite connection: create or migrate tables, update pending sequences,
 * initialize, and destroy rows older than a height.
 */
namespace ChimaeraPlatform.Storage
{
    public interface IStorageServiceInitializer
    {
        void CreateOrMigrateTables(SQLite.SQLiteConnection storageService);
        void UpdatePendingSequences(SQLite.SQLiteConnection storageService);
        void InitializeStorageService(SQLite.SQLiteConnection storageService);
        void DestroyRowsOlderThan(int height, SQLite.SQLiteConnection storageService);
    }
}
