/*
 * Routes storables between two SQLite connections: a file database opened by Initialize and an
 * in-memory pending database created on first use. Command.IsPending picks which of the two
 * CurrentConnection returns, and so where Save, Insert and Destroy write. Reads look in pending
 * first, mark pending hits with IsPending, and let a pending row hide the stored row with the same
 * id. Deletion normally sets DeletedHeight, and deleted rows are filtered out unless
 * includeDeleted is set. The static Cache and SingleCache hold query results, and writes purge
 * them. Settings must be assigned before Initialize.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using SQLite;
using ChimaeraPlatform.Models;
using SQLiteNetExtensions.Extensions;
using System.Threading;

namespace ChimaeraPlatform.Storage
{
	public static class StorageService
	{
		public static bool IsInitialized => PersistentStorage != null;
		public static IStorageServiceSettings Settings { get; set; }

		/// <summary>
		/// Built on the first access to PendingStorage. When Chimaera.Game is set, it creates or
		/// migrates the tables and sets the pending sequences; otherwise the database starts empty.
		/// </summary>
		static readonly Lazy<SQLiteConnection> memoryConnection = new Lazy<SQLiteConnection>(() =>
		{
			var conn = new SQLiteConnection(":memory:");

			Chimaera.Game?.CreateOrMigrateTables(conn);

			Chimaera.Game?.UpdatePendingSequences(conn);

			return conn;
		});

		internal static SQLiteConnection PersistentStorage { get; private set; }

		internal static SQLiteConnection PendingStorage => memoryConnection.Value;

		public static void Initialize()
		{
			if (Settings == null)
			{
				throw new Exception("[StorageService] Settings have not been set yet; please do so before calling Initialize.");
			}

			if (IsInitialized)
			{
				throw new Exception("[StorageService] is already initialized.");
			}

			SQLiteNetExtensions.Extensions.ReadOperations.EnableRuntimeAssertions = Settings.EnableRuntimeAssertions;

			// The provider and the serialized threading mode are set before the first connection
			// opens, because SQLite accepts sqlite3_config only before it initializes.
			SQLitePCL.raw.SetProvider(new SQLitePCL.SQLite3Provider_e_sqlite3());
			// The transport thread, the name update timer and the main thread share these
			// connections, which only SQLite's serialized mode allows.
			SQLitePCL.raw.sqlite3_config(SQLitePCL.raw.SQLITE_CONFIG_SERIALIZED);

			PersistentStorage = new SQLiteConnection(Settings.Path, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create);
			PersistentStorage.Trace = Settings.Trace;
			PersistentStorage.TimeExecution = Settings.TimeExecution;
			// DELETE journal mode removes the rollback journal at the end of each transaction.
			PersistentStorage.ExecuteScalar<int>("pragma journal_mode = DELETE;");
			if (Chimaera.ClientConfiguration.ApplicationPlatform == ChimaeraPlatform.Interfaces.ApplicationPlatform.Windows)
			{
				// On Windows, writes are handed to the OS without waiting for them to reach disk.
				// The exclusive lock taken on first access is held until the connection closes,
				// which keeps other processes out of the file.
				PersistentStorage.ExecuteScalar<int>("pragma synchronous = OFF;");
				PersistentStorage.ExecuteScalar<int>("pragma locking_mode = EXCLUSIVE;");
			}

			Logger.Log("[StorageService] Connected to PersistentStorage.");
		}

		public static void DeleteDatabase()
		{
			// The connection is closed first so the file is not held open when it is deleted;
			// Settings must still be set to give the path.
			Dispose();
			File.Delete(Settings.Path);
		}

		public static void Delete<T>(T storable) where T : IStorable
		{
			if (storable == null) return;

			// Soft delete: the row stays and records the block height at which it was deleted.
			// Save sends it to the pending or the persistent connection according to
			// Command.IsPending.
			storable.DeletedHeight = Chimaera.CurrentBlockHeight;
			Save(storable);

			Cache<T>.PurgeAll();
			SingleCache<T>.Purge(storable.GetId());
		}

		public static void Restore<T>(T storable) where T : IStorable
		{
			if (storable == null) return;

			// Setting DeletedHeight back to zero undoes Delete; unlike Undelete, the single-item
			// cache is purged here as well.
			storable.DeletedHeight = 0;
			Save(storable);

			Cache<T>.PurgeAll();
			SingleCache<T>.Purge(storable.GetId());
		}

		public static void Destroy<T>(T storable, bool forcePersistent = false) where T : IStorable
		{
			// Hard delete from the current connection, or from the file database when
			// forcePersistent is set.
			var connection = forcePersistent ? PersistentStorage : CurrentConnection;
			connection.Delete(storable);

			// During reorganization, removing the row that holds the table's highest autoincrement
			// id steps the counter back: seq 42 and id 42 gives 41, so the next insert reuses 42.
			// The counter is always read and written on the persistent connection. A mismatch is
			// only logged, and never for CandyInstance.
			if (Command.IsReorganizing && storable.GetId() is int i)
			{
				var seq = SqliteSequence.Load<T>();
				if (seq != null && seq.Value == i)
				{
					seq.Value--;
					seq.Update();
				}
				else if (seq != null && seq.Value != i && typeof(T).Name != "CandyInstance")
				{
					Logger.LogError(string.Format("ERROR pkid mismatch {0} {1} != {2}", typeof(T).Name, seq.Value, i));
				}
			}

			Cache<T>.PurgeAll();
			SingleCache<T>.Purge(storable.GetId());
		}

		public static void Insert<T>(T storable, bool forcePersistent = false) where T : IStorable
		{
			// Forced inserts skip the IsPending stamp and leave the caches as they are.
			if (forcePersistent)
			{
				PersistentStorage.Insert(storable);
			}
			else
			{
				storable.IsPending = Command.IsPending;

				CurrentConnection.Insert(storable);
				Cache<T>.PurgeAll();
			}
		}

		public static void Save<T>(T storable) where T : IStorable
		{
			storable.IsPending = Command.IsPending;

			// Update returns the affected row count; 0 means no row exists yet in this connection,
			// so it is inserted. A pending copy keeps its id, so it shadows the stored row.
			if (CurrentConnection.Update(storable) == 0)
				CurrentConnection.Insert(storable, Command.IsPending ? "OR REPLACE" : "");

			// Purging both caches makes the next cached Single or Load go back to the databases.
			Cache<T>.PurgeAll();
			SingleCache<T>.Purge(storable.GetId());
		}

		/// <summary>
		/// Loads lazy loaded properties from the database.
		/// </summary>
		public static T LoadChildren<T> (T storable, bool recursive = false) where T : IStorable
		{
			// Pending is read last, so whatever its read assigns to the relationship properties is
			// what remains.
			PersistentStorage.GetChildren(storable, recursive);
			PendingStorage.GetChildren(storable, recursive);
			return storable;
		}


		public static void Undelete<T>(T storable) where T : IStorable
		{

			storable.DeletedHeight = 0;

            Save(storable);
			// Only the list cache is purged here; Save has already purged both caches.
			Cache<T>.PurgeAll();
		}


		public static bool IsPersistent<T>(T storable) where T : AutoIncrementedTable, new()
		{
			// True for a non-pending object, or for a pending one whose Id also exists in the file
			// database.
			return !storable.IsPending || Single<T>(storable.Id, forcePersistent: true) != null;
		}


		public static T Single<T>(string id, bool includeDeleted = false, bool forcePersistent = false) where T : BaseTable<string>, new()
		{
			// Each id overload wraps the id in an equality expression and hands it to the
			// expression overload.
			return Single<T>(e => e.Id == id, includeDeleted, forcePersistent);
		}


		public static T Single<T>(Guid id, bool includeDeleted = false, bool forcePersistent = false) where T : BaseTable<Guid>, new()
		{
			return Single<T>(e => e.Id == id, includeDeleted, forcePersistent);
		}


		public static T Single<T>(int id, bool includeDeleted = false, bool forcePersistent = false) where T : BaseTable<int>, new()
		{
			return Single<T>(e => e.Id == id, includeDeleted, forcePersistent);
		}


		public static T Single<T>(Expression<Func<T, bool>> expression, bool includeDeleted = false, bool forcePersistent = false) where T : IStorable, new()
		{
			// forcePersistent skips pending entirely, and the deleted filter runs in memory after
			// ToList.
			if (forcePersistent)
				return PersistentStorage.Table<T>()
				  .Where(expression).ToList()
				  .Where(e => includeDeleted || !e.IsDeleted)
				  .FirstOrDefault();

			var pendingResult = PendingStorage.Table<T>()
				.Where(expression)
				.FirstOrDefault();

			// Pending wins: a live pending match is marked and returned. A deleted pending match,
			// when deleted rows are not wanted, gives way to the next live pending match. Failing
			// that, it gives way to the first live persistent match, but only if that match's id
			// differs, so a pending deletion hides the stored copy of the same row. Example:
			// pending id 5 deleted and persistent id 5 live returns null.
			T result = default;
			if (pendingResult != null)
			{
				if (pendingResult.IsDeleted && !includeDeleted)
				{
					var realItems = PendingStorage.Table<T>()
					.Where(expression).ToList()
					.Where(e => includeDeleted || !e.IsDeleted);

					var real = realItems.FirstOrDefault();
					if (real == null)
					{
						var persistentItems = PersistentStorage.Table<T>()
						.Where(expression).ToList()
						.Where(e => includeDeleted || !e.IsDeleted);

						var pres = persistentItems.FirstOrDefault();

						if (pres != null && !object.Equals(pres.GetId(), pendingResult.GetId()))
						{
							return pres;
						}
					}
					else
						real.IsPending = true;
					return real;
				}

				pendingResult.IsPending = true;
				return pendingResult;
			}
			else
			{
				result = PersistentStorage.Table<T>()
					.Where(expression).ToList()
					.Where(e => includeDeleted || !e.IsDeleted)
					.FirstOrDefault();

				return result;
			}

		}


		public static T Single<T>(string cacheKey, Expression<Func<T, bool>> expression, bool includeDeleted = false, bool forcePersistent = false) where T : IStorable, new()
		{
			if (forcePersistent)
				return PersistentStorage.Table<T>()
				  .Where(expression).ToList()
				  .Where(e => includeDeleted || !e.IsDeleted)
				  .FirstOrDefault();

			// A cache hit returns before includeDeleted is looked at, so the key has to stand for
			// the whole query.
			var cacheResult = Cache<T>.Get(cacheKey);
			if (cacheResult != null)
				return cacheResult.FirstOrDefault();

			var pendingResult = PendingStorage.Table<T>()
				.Where(expression)
				.FirstOrDefault();

			T result = default;
			if (pendingResult != null)
			{
				if (pendingResult.IsDeleted && !includeDeleted)
				{
					var realItems = PendingStorage.Table<T>()
					.Where(expression).ToList()
					.Where(e => includeDeleted || !e.IsDeleted);

					var real = realItems.FirstOrDefault();
					if (real == null)
					{
						cacheResult = PersistentStorage.Table<T>()
						.Where(expression).ToList()
						.Where(e => includeDeleted || !e.IsDeleted);

						var pres = cacheResult.FirstOrDefault();

						if (pres != null && !object.Equals(pres.GetId(), pendingResult.GetId()))
						{
							// Only persistent results are cached, trimmed to one item; pending
							// results are never stored under the key.
							if (cacheResult.Count() > 0)
								Cache<T>.Add(cacheKey, cacheResult.ToList().GetRange(0, 1));

							return pres;
						}
					}
					else
						real.IsPending = true;

					return real;

				}

				pendingResult.IsPending = true;

				return pendingResult;
			}
			else
			{
				cacheResult = PersistentStorage.Table<T>()
				  .Where(expression).ToList()
				  .Where(e => includeDeleted || !e.IsDeleted);

				result = cacheResult.FirstOrDefault();

				if (cacheResult.Count() > 0)
					Cache<T>.Add(cacheKey, cacheResult.ToList().GetRange(0, 1));

				return result;
			}

		}


		public static IEnumerable<T> Load<T>(bool includeDeleted = false) where T : IStorable, new()
		{
			var persistentResult = PersistentStorage.Table<T>();
			var pendingResult = PendingStorage.Table<T>();

			// Pending rows come first in Union, which keeps the first of each pair with equal ids,
			// so a pending copy replaces the stored one. The deleted filter runs after the merge,
			// so a deleted pending copy hides a live stored row. Both tables are read in full.
			return pendingResult.Do(p => p.IsPending = true)
			  .Union(persistentResult, new IStorableEqualityComparer<T>())
			  .Where(e => includeDeleted || !e.IsDeleted);
		}

		public static IEnumerable<T> Load<T>(string cacheKey, bool includeDeleted = false) where T : IStorable, new()
		{
			var cacheResult = Cache<T>.Get(cacheKey);
			if (cacheResult != null)
				return cacheResult;

			var persistentResult = PersistentStorage.Table<T>();
			var pendingResult = PendingStorage.Table<T>();

			cacheResult = pendingResult.Do(p => p.IsPending = true)
			  .Union(persistentResult, new IStorableEqualityComparer<T>())
			  .Where(e => includeDeleted || !e.IsDeleted);

			// The merged rows are copied to a list and kept until the next write to T purges the
			// cache.
			return Cache<T>.Add(cacheKey, cacheResult);
		}

		public static IEnumerable<T> Load<T>(Expression<Func<T, bool>> expression, bool includeDeleted = false) where T : IStorable, new()
		{
			// Each connection applies the expression before the same pending-first merge.
			var persistentResult = PersistentStorage.Table<T>()
			  .Where(expression).ToList();

			var pendingResult = PendingStorage.Table<T>()
			  .Where(expression).ToList();
			return pendingResult.Do(p => p.IsPending = true)
			  .Union(persistentResult, new IStorableEqualityComparer<T>())
			  .Where(e => includeDeleted || !e.IsDeleted);
		}

		public static IEnumerable<T> Load<T>(string cacheKey, Expression<Func<T, bool>> expression, bool includeDeleted = false) where T : IStorable, new()
		{
			var cacheResult = Cache<T>.Get(cacheKey);
			if (cacheResult != null)
				return cacheResult;

			cacheResult = Load(expression, includeDeleted);

			return Cache<T>.Add(cacheKey, cacheResult);
		}


		public static void RunInTransaction(Action transaction)
		{
			// The mutex makes concurrent callers in this process wait their turn, and
			// Command.IsPending chooses the connection at the time of the call.
			Mutex.WaitOne();
			try
			{
				StorageService.CurrentConnection.RunInTransaction(transaction);
			}
			finally
			{
				Mutex.ReleaseMutex();
			}
		}


		public static bool IsCachingEnabled => Settings.EnableCaching;



		internal static void Dispose()
		{
			// Nulling PersistentStorage makes IsInitialized false, so Initialize can run again.
			PersistentStorage?.Dispose();
			PersistentStorage = null;

			if (memoryConnection.HasValue)
			{
				memoryConnection.Dispose();
			}

			PersistentStorage = null;
		}

		internal static bool GetIsNameUpdateAlreadyProcessed(string txid)
		{
			return GetProcessedNameUpdate(txid) != null;
		}

		internal static ProcessedNameUpdate GetProcessedNameUpdate(string txid)
		{
			// The lookup runs on the current connection, so in pending mode only pending records
			// are seen.
			return CurrentConnection.Table<ProcessedNameUpdate>()
				.Where(u => u.Id == txid)
				.FirstOrDefault();
		}

		internal static void DestroyProcessedNameUpdate(string txid)
		{
			var nameUpdate = GetProcessedNameUpdate(txid);
			if (nameUpdate == null)
				return;

			nameUpdate.Destroy();
		}

		internal static void ResetPending()
		{
			if (memoryConnection.HasValue)
			{
				memoryConnection.Dispose();
				Logger.Log("[StorageService] Reset pending storage.");
			}
		}

		public static SQLiteConnection CurrentConnection => Command.IsPending ? PendingStorage : PersistentStorage;

		private static Mutex Mutex = new Mutex();
	}

	/// <summary>
	/// Each closed type T has its own static dictionary. Get returns null on a miss, while Add
	/// always stores a list, so a cached empty result still counts as a hit.
	/// </summary>
	static class Cache<T> where T : IStorable
	{
		static readonly Dictionary<string, List<T>> dictionary = new Dictionary<string, List<T>>();

		internal static IEnumerable<T> Get(string key)
		{
			if (!dictionary.ContainsKey(key))
				return null;

			return dictionary?[key];
		}

		internal static IEnumerable<T> Add(string key, IEnumerable<T> collection)
		{
			var list = collection.Cast<T>().ToList();
			dictionary[key] = list;
			return list;
		}

		internal static void Purge(string key)
		{
			dictionary.Remove(key);
		}

		internal static void PurgeAll()
		{
			dictionary.Clear();
		}
	}

	static class SingleCache<T> where T : IStorable
	{
		static readonly Dictionary<object, T> dictionary = new Dictionary<object, T>();

		internal static T Get(object id)
		{
			return dictionary.ContainsKey(id) ? dictionary[id] : default;
		}

		internal static T Add(T item)
		{
			if (item == null)
				return item;

			dictionary[item.GetId()] = item;
			return item;
		}

		internal static void Purge(object key)
		{
			dictionary.Remove(key);
		}

		internal static void PurgeAll()
		{
			dictionary.Clear();
		}
	}

	/// <summary>
	/// Wrapper to find the current ID value for a table:
	/// </summary>
	[Table("sqlite_sequence")]
	public class SqliteSequence
	{
		/// <summary>
		/// Table name.
		/// </summary>
		[PrimaryKey]
		[Column("name")]
		public string Name { get; set; }

		/// <summary>
		/// Highest ID (primary key) in the table.
		/// </summary>
		[Column("seq")]
		public int Value { get; set; }

		/// <summary>
		/// sqlite_sequence is SQLite's own table of AUTOINCREMENT counters, one row per table, and
		/// the row is found by the table name from the persistent connection's mapping of T.
		/// </summary>
		public static SqliteSequence Load<T>() where T : IStorable
		{
			var table = StorageService.PersistentStorage.GetMapping<T>().TableName;

			return StorageService.PersistentStorage
				.Table<SqliteSequence>()
				.Where(t => t.Name == table)
				.FirstOrDefault();
		}

		public static SqliteSequence Load<T>(SQLiteConnection connection) where T : IStorable
		{
			// The table name comes from the persistent connection's mapping even when another
			// connection is read.
			var table = StorageService.PersistentStorage.GetMapping<T>().TableName;

			return connection
				.Table<SqliteSequence>()
				.Where(t => t.Name == table)
				.FirstOrDefault();
		}

		public void Update()
		{
			StorageService.PersistentStorage.Update(this);
		}


		public void Update(SQLiteConnection connection)
		{
			connection.Update(this);
		}


		public void Insert(SQLiteConnection connection)
		{
			connection.Insert(this);
		}
	}

	class IStorableEqualityComparer<T> : IEqualityComparer<T> where T : IStorable
	{
		/// <summary>
		/// Two items are equal when their ids' hash codes match; StorageService.Load relies on this
		/// so Union drops the stored copy of an id that is already pending.
		/// </summary>
		public bool Equals(T x, T y)
		{
			return GetHashCode(x) == GetHashCode(y);
		}

		public int GetHashCode(T obj)
		{
			return obj.GetId().GetHashCode();
		}
	}
}
