/*
 * Holds the storage settings, a set of extension methods that let a row save, delete, restore or
 * destroy itself by forwarding to the static StorageService, and SqliteStorageService, a thin
 * IStorageService over a single sqlite-net connection. The single-item extensions skip a null item
 * and return their argument, so calls can be chained; Restore also logs the null. Most service
 * methods pass straight to the connection. Save is the exception: it first stamps IsPending from
 * Command.IsPending.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using SQLite;
using ChimaeraPlatform.Models;
using SQLiteNetExtensions.Extensions;
using ChimaeraPlatform.Interfaces;

namespace ChimaeraPlatform.Storage
{
	[Serializable]
	public struct StorageServiceSettings : IStorageServiceSettings
	{
		public string folder;
		public int cacheInterval;
		public int cacheLength;
		public bool enableCaching;
		public bool enableRuntimeAssertions;
		public bool trace;
		public bool timeExecution;

		public bool Trace { get => trace; }
		public bool TimeExecution { get => timeExecution; }

		/// <summary>
		/// The database file always sits directly in folder under a fixed name. If folder is null,
		/// Path.Combine throws.
		/// </summary>
		public string Path { get => System.IO.Path.Combine(folder, "TreatFighter.sqlite"); }
		public bool EnableCaching { get => enableCaching; }
		public bool EnableRuntimeAssertions { get => enableRuntimeAssertions; }
	}

	public static class IStorableExtensions
	{
		public static T Delete<T>(this T storable) where T : class, IStorable
		{
			if (storable != null)
			{
				StorageService.Delete<T>(storable);
			}
			return storable;
		}

		public static IEnumerable<T> DeleteAll<T>(this IEnumerable<T> storables) where T : class, IStorable
		{
			// Returns the same enumerable it was given. A deferred query is therefore enumerated
			// here, and again by any caller that reads the result.
			foreach (T storable in storables)
			{
				storable.Delete();
			}
			return storables;
		}
		public static T Restore<T>(this T storable) where T : class, IStorable
		{
			if (storable != null)
			{
				StorageService.Restore<T>(storable);
			} else
				Logger.LogError("[Restore] Trying to restore null item! " + typeof(T).Name);

			return storable;
		}

		public static IEnumerable<T> RestoreAll<T>(this IEnumerable<T> storables) where T : class, IStorable
		{
			foreach (T storable in storables)
			{
				storable.Restore();
			}
			return storables;
		}

		public static void Destroy<T> (this T storable, bool forcePersistent = false) where T : class, IStorable
		{
			if (storable != null)
			{
				StorageService.Destroy<T>(storable, forcePersistent);
			}
		}

		public static void DestroyAll<T>
			(this IEnumerable<T> storables, bool forcePersistent = false) where T : class, IStorable
		{
			// Destroys items last to first. Reverse buffers the whole sequence before the first
			// Destroy runs.
			storables
				.Reverse()
				.ForEach(s => s.Destroy(forcePersistent));
		}


		public static T Insert<T>(this T storable) where T : class, IStorable
		{
			if (storable != null)
			{
				StorageService.Insert<T>(storable);
			}
			return storable;
		}

		public static T LoadChildren<T> (this T storable, bool recursive = false) where T : class, IStorable
		{
			// Returns null for a null item instead of calling the service.
			return storable != null ? StorageService.LoadChildren<T>(storable, recursive) : default;
		}

		public static IEnumerable<T> InsertAll<T>(this IEnumerable<T> storables) where T : class, IStorable
		{
			foreach (T storable in storables)
			{
				storable.Insert();
			}
			return storables;
		}

		public static T Save<T>(this T storable) where T : class, IStorable
		{
			if (storable != null)
			{
				StorageService.Save<T>(storable);
			}
			return storable;
		}

		public static T Update<T> (this T storable, Action<T> updateAction) where T : class, IStorable
		{
			if (storable != null)
			{
				// The action runs before the save. A null action still saves the item unchanged.
				updateAction?.Invoke(storable);
				storable.Save();
			}
			return storable;
		}

		public static IEnumerable<T> SaveAll<T>(this IEnumerable<T> storables) where T : class, IStorable
		{
			foreach (T storable in storables)
			{
				storable.Save();
			}
			return storables;
		}
	}

	/// <summary>
	/// A wrapper around SQLite. Can query for tables and logically
	/// manage undo-able transactions.
	/// </summary>
	public class SqliteStorageService : IStorageService
	{
		private readonly IStorageServiceSettings settings;
		private readonly SQLiteConnection connection;

		public SqliteStorageService(IStorageServiceSettings settings)
		{
			this.settings = settings;

			// The native provider has to be chosen before any connection opens. Multithread mode
			// lets several threads use SQLite as long as no single connection is used by two
			// threads at once.
			SQLitePCL.raw.SetProvider(new SQLitePCL.SQLite3Provider_e_sqlite3());
			SQLitePCL.raw.sqlite3_config(SQLitePCL.raw.SQLITE_CONFIG_MULTITHREAD);

			// Opens the file for reading and writing, and creates it when it does not exist.
			connection = new SQLiteConnection(settings.Path, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create);
			connection.Trace = settings.Trace;
			connection.TimeExecution = settings.TimeExecution;

			// Uses the rollback journal, so a crash mid-write leaves the file consistent
			// and rollbacks restore data.
			connection.ExecuteScalar<int>("pragma journal_mode = DELETE;");
		}

		public void Close()
		{
			connection.Close();
		}

		public void Commit()
		{
			connection.Commit();
		}

		public void Create<T>()
		{
			connection.CreateTable<T>();
		}

		public void Delete(IStorable storable)
		{
			// Removes the row by its primary key.
			connection.Delete(storable);
		}

		public void DeleteAll<T>()
		{
			connection.DeleteAll<T>();
		}

		public void Dispose()
		{
			connection.Dispose();
		}

		public void Initialize()
		{

		}

		public void Insert(IStorable storable)
		{
			connection.Insert(storable);
		}

		public void InsertAll(IEnumerable<IStorable> storables)
		{
			connection.InsertAll(storables);
		}

		public void Release(string savepoint)
		{
			// Takes a name returned by SaveTransactionPoint. Changes made after that savepoint are
			// kept.
			connection.Release(savepoint);
		}

		public void Rollback()
		{
			connection.Rollback();
		}

		public void RollbackTo(string savepoint)
		{
			// Undoes every change made after the named savepoint while keeping the enclosing
			// transaction open.
			connection.RollbackTo(savepoint);
		}

		public void RunInTransaction(Action action)
		{
			// Commits when the action returns. If the action throws, it rolls back and rethrows.
			connection.RunInTransaction(action);
		}

		/// <summary>
		/// Loads all rows of a SQLite table.
		/// </summary>
		public IEnumerable<T> Load<T>() where T: IStorable, new()
		{
			// Returns the connection's deferred table query, so rows are read each time it is
			// enumerated, not at this call.
			return connection.Table<T>();
		}

		public void Save(IStorable storable)
		{
			// IsPending is not mapped, so this marks only the in-memory object. The database row
			// is unaffected.
			storable.IsPending = Command.IsPending;
			connection.Update(storable);
		}

		public string SaveTransactionPoint()
		{
			// Returns the savepoint name that Release and RollbackTo expect.
			return connection.SaveTransactionPoint();
		}
	}
}
