/*
 * Interfaces for a storage backend: settings that give the database path and switch tracing,
 * timing, caching and runtime assertions, a transaction runner, and the insert, load, delete,
 * commit and savepoint operations that MemoryStorageService implements.
 */
using System;
using System.Collections.Generic;
using ChimaeraPlatform.Models;
using SQLite;

namespace ChimaeraPlatform.Storage
{
	public interface IStorageServiceSettings
	{
		bool Trace { get; }
		bool TimeExecution { get; }
		string Path { get; }
		bool EnableCaching { get; }
		bool EnableRuntimeAssertions { get; }
	}

	public interface IStorableTransactions
	{
		void RunInTransaction(Action action);
	}

	public interface IStorageService : IDisposable, IStorableTransactions
	{
		void Close();
		void Create<T>();
		void Commit();
		void Delete(IStorable storable);
		void DeleteAll<T>();
		void Initialize();
		void Insert(IStorable storable);
		void InsertAll(IEnumerable<IStorable> storables);
		IEnumerable<T> Load<T>() where T : IStorable, new();
		void Release(string savepoint);
		void Rollback();
		void RollbackTo(string savepoint);
		void Save(IStorable storable);
		string SaveTransactionPoint();
	}
}
