/*
 * Declares a disposable storage service covering its lifecycle, per-type table creation and
 * clearing, record insert, save and delete, per-type loading, and transactions.
 */
using System;
using System.Collections.Generic;

namespace ChimaeraPlatform.Storage
{
    public interface IStorageService : IDisposable
    {
        void Initialize();
        void Close();
        void Create<T>();
        void DeleteAll<T>();
        void Commit();
        void Rollback();
        void Insert(IStorable storable);
        void Save(IStorable storable);
        void InsertAll(IEnumerable<IStorable> storables);
        void Delete(IStorable storable);
        void RunInTransaction(Action action);
        /// <summary>
        /// Returns a savepoint name of the kind that Release and RollbackTo take.
        /// </summary>
        string SaveTransactionPoint();
        void Release(String savepoint);
        void RollbackTo(String savepoint);

        IEnumerable<T> Load<T>() where T : IStorable, new();
    }
}
