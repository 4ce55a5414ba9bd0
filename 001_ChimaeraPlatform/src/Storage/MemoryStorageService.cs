/*
 * Keeps storables in memory, one Cache per runtime type, each a dictionary keyed by the object's
 * GetId value, so saving an object whose id is already present replaces it. Insert and InsertAll
 * just save. Commit, Rollback, Release and RollbackTo do nothing, SaveTransactionPoint returns an
 * empty string, and RunInTransaction simply runs the action.
 */
using ChimaeraPlatform.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ChimaeraPlatform.Storage
{
	public class MemoryStorageService : IStorageService
	{
		private class Cache
		{
			internal void Clear()
			{
				dictionary.Clear();
			}

			internal void Delete(IStorable storable)
			{
				var key = storable.GetId();
				if (dictionary.ContainsKey(key))
				{
					dictionary.Remove(key);
				}
			}

			internal void Save(IStorable storable)
			{
				var key = storable.GetId();
				// Every object stored here is marked pending.
				storable.IsPending = true;
				dictionary[key] = storable;
			}

			internal IEnumerable<T> Load<T>()
			{
				return dictionary.Values.Cast<T>();
			}

			private readonly Dictionary<object, IStorable> dictionary = new Dictionary<object, IStorable>();
		}

		private readonly Dictionary<Type, Cache> dictionary = new Dictionary<Type, Cache>();

		public void Close()
		{
			Dispose();
		}

		public void Commit()
		{
		}

		public void Create<T>()
		{
			GetCache<T>();
		}

		public void Delete(IStorable storable)
		{
			var type = storable.GetType();
			// Deleting an object of a type that was never saved does nothing.
			if (dictionary.ContainsKey(type))
			{
				dictionary[type].Delete(storable);
			}
		}

		public void DeleteAll<T>()
		{
			var type = typeof(T);
			if (dictionary.ContainsKey(type))
			{
				dictionary[type].Clear();
			}
		}

		public void Dispose()
		{
			// Clears every per-type cache before dropping them; Close does the same.
			dictionary.Values.ForEach(c => c.Clear());
			dictionary.Clear();
		}

		public void Initialize()
		{
			
		}

		public void Insert(IStorable storable)
		{
			Save(storable);
		}

		public void InsertAll(IEnumerable<IStorable> storables)
		{
			storables.ForEach(Insert);
		}

		public IEnumerable<T> Load<T>() where T : IStorable, new()
		{
			// The cache is found by typeof(T), while Save and Delete use the object's runtime
			// type. So only objects whose runtime type is exactly T are returned, and a type never
			// seen gets a new empty cache.
			return GetCache<T>().Load<T>();
		}

		public void Release(string savepoint)
		{
		}

		public void Rollback()
		{
		}

		public void RollbackTo(string savepoint)
		{
		}

		public void RunInTransaction(Action action)
		{
			if (action == null)
				return;
			action();
		}

		public void Save(IStorable storable)
		{
			GetCache(storable.GetType()).Save(storable);
		}

		public string SaveTransactionPoint()
		{
			return string.Empty;
		}

		private Cache GetCache<T> ()
		{
			return GetCache(typeof(T));
		}

		private Cache GetCache(Type type)
		{
			if (!dictionary.ContainsKey(type))
			{
				dictionary[type] = new Cache();
			}
			return dictionary[type];
		}
	}
}
