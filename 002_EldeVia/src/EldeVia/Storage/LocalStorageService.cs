using System;
using System.IO;
using System.Collections.Generic;

using UnityEngine;


namespace EldeVia.Storage
{
	/// <summary>
	/// Stores each item as a JSON file under the persistent data path, one folder per storage key
	/// value, with the file named after the type name plus ".tfs".
	/// </summary>
	public class LocalStorageService : ServiceBehaviour, IStorageService
	{
		public LocalStorageService()
		{
		}

		public void Initialize(Conductor conductor) { }

		public Deferred Stop()
		{
			return Deferred.Succeed(true);
		}

		/*
		#######################################################################
		Saving
		#######################################################################
		*/

		public Deferred Save(IStorable item)
		{
			try
			{
				// Get state
				Dictionary<string, object> state = item.GetState(this);

				// Write it out
				string path = GetPath(item, state);
				if (!Directory.Exists(Path.GetDirectoryName(path)))
					Directory.CreateDirectory(Path.GetDirectoryName(path));

				string data = JsonFx.Json.JsonWriter.Serialize(state);
				FileStream stream = File.Create(path);
				StreamWriter writer = new StreamWriter(stream);
				writer.WriteLine(data);
				writer.Close();

				return Deferred.Succeed(true);
			}
			catch (Exception e)
			{
				return Deferred.Fail(e);
			}
		}

		/*
		#######################################################################
		Loading
		#######################################################################
		*/

		/// <summary>
		/// Loads a single item stored under the given keys.
		/// </summary>
		public Deferred Load<T>(List<string> keys, GameObject into = null, bool instantiate = false, Transform parent = null) where T : IStorable
		{
			try
			{
				T item;

				// Setup our target to stuff in.
				if (into != null)
				{
					// instantiate into if needed
					if (instantiate)
					{
						// Instantiate already takes the parent; the later assignment sets it
						// again.
						into = GameObject.Instantiate(into, parent);

						if (parent != null)
							into.transform.parent = parent;
					}

					// Check to make sure the class exists on the given game object.
					item = into.GetComponent<T>();
					if (item == null)
					{
						return Deferred.Fail(new System.ArgumentException(
							"Can not load " + typeof(T).Name + " into " + into.name + " as it has no matching " + typeof(T).Name + " component."
						));
					}
				}
				// If this is a component class, instantiate it onto a new object and load it.
				else if (typeof(Component).IsAssignableFrom(typeof(T)))
				{
					// The new object keeps the name "temp", unless the loaded state renames it.
					GameObject temp = new GameObject("temp", typeof(T));
					item = temp.GetComponent<T>();

					if (parent != null)
						temp.transform.parent = parent;
				}
				// Otherwise create a new instance and load that.
				else
				{
					item = (T)Activator.CreateInstance(typeof(T));
				}

				string path = GetPath(keys, item.GetTypeName(this));

				// Check if we exist
				if (!File.Exists(path))
					return Deferred.Succeed(null);

				// Read back in
				FileStream stream = File.OpenRead(path);
				StreamReader reader = new StreamReader(stream);
				string data = reader.ReadToEnd();
				reader.Close();

				object d = JsonFx.Json.JsonReader.Deserialize(data);
				item.SetState(this, d as Dictionary<string, object>);

				// Send back the item.
				return Deferred.Succeed(item);
			}
			catch (Exception e)
			{
				return Deferred.Fail(e);
			}
		}

		/*
		#######################################################################
		Deleting
		#######################################################################
		*/

		public Deferred Delete(IStorable item)
		{
			try
			{
				Dictionary<string, object> state = item.GetState(this);
				string path = GetPath(item, state);

				if (File.Exists(path))
					File.Delete(path);

				return Deferred.Succeed(true);
			}
			catch (Exception e)
			{
				return Deferred.Fail(e);
			}
		}

		/*
		#######################################################################
		Lists
		#######################################################################
		*/

		public Deferred LoadList<T>(List<string> keys, GameObject template = null, Transform parent = null) where T : IStorable
		{
			try
			{
				T temp;

				// Setup our target to stuff in.
				if (template != null)
				{
					// Check to make sure the class exists on the given game object.
					temp = template.GetComponent<T>();
					if (temp == null)
					{
						return Deferred.Fail(new System.ArgumentException(
							"Can not load " + typeof(T).Name + " into " + template.name + " as it has no matching " + typeof(T).Name + " component."
						));
					}
				}
				// If this is a component class, instantiate it onto a new object and load it.
				else if (typeof(Component).IsAssignableFrom(typeof(T)))
				{
					GameObject holder = new GameObject("temp", typeof(T));
					temp = holder.GetComponent<T>();
				}
				// Otherwise create a new instance and load that.
				else
				{
					temp = (T)Activator.CreateInstance(typeof(T));
				}

				// Load data into item list
				Dictionary<string, object> dataMap = LoadListData(keys, temp.GetTypeName(this));

				// Send back the loaded items.
				List<T> items = new List<T>();
				if (dataMap == null)
					return Deferred.Succeed(items);

				// Instantiate items
				foreach (var obj in dataMap.Values)
				{
					// Get our item.
					T item;
					if (template != null)
					{
						item = GameObject.Instantiate(template, parent).GetComponent<T>();
					}
					else if (typeof(Component).IsAssignableFrom(typeof(T)))
					{
						string name = typeof(T).Name;
						// A saved "name" is used to reuse an existing child of the parent with
						// that name, so reloading updates objects in place instead of duplicating
						// them.
						if ((obj as Dictionary<string, object>).ContainsKey("name"))
							name = (obj as Dictionary<string, object>)["name"] as string;

						if (parent != null && !string.IsNullOrEmpty(name))
						{
							Transform child = parent.Find(name);
							GameObject itemObject = null;
							if (child == null)
							{
								itemObject = new GameObject(name, typeof(T));
								itemObject.transform.parent = parent;
							}
							else
							{
								itemObject = child.gameObject;
							}
							item = itemObject.GetComponent<T>();
						}
						else
						{
							GameObject itemObject = new GameObject(name, typeof(T));
							item = itemObject.GetComponent<T>();

							if (parent != null)
								itemObject.transform.parent = parent;
						}
					}
					else
					{
						item = (T)Activator.CreateInstance(typeof(T));
					}

					item.SetState(this, obj as Dictionary<string, object>);

					items.Add(item);
				}

				return Deferred.Succeed(items);
			}
			catch (Exception e)
			{
				return Deferred.Fail(e);
			}
		}

		public Deferred UpdateListItem(IStorable item)
		{
			try
			{
				// Get data from item
				Dictionary<string, object> data = item.GetState(this);

				// Load the data as list data
				Dictionary<string, object> list = LoadListData(item, data);

				// Update our list
				List<string> keys = item.GetStorageKeys(this);
				// The item's last storage key names its entry in the list, so saving an item with
				// the same key replaces the earlier entry.
				string itemKey = (string)data[keys[keys.Count - 1]];
				if (list == null)
					list = new Dictionary<string, object>();

				list[itemKey] = data;

				// Save our list data
				SaveListData(GetItemKeyValues(item, data, true), item.GetTypeName(this), list);

				return Deferred.Succeed(true);
			}
			catch (Exception e)
			{
				Debug.LogError(e);
				return Deferred.Fail(e);
			}
		}

		public Deferred DeleteListItem(IStorable item)
		{
			try
			{
				// Get data from item
				Dictionary<string, object> data = item.GetState(this);

				// Load the data as list data
				Dictionary<string, object> list = LoadListData(item, data);

				// Update our list
				List<string> keys = item.GetStorageKeys(this);
				string itemKey = (string)data[keys[keys.Count - 1]];
				// Deleting an entry that is not there still succeeds.
				if (list == null || !list.ContainsKey(itemKey))
					return Deferred.Succeed(true);

				list.Remove(itemKey);

				// Save our list data
				SaveListData(GetItemKeyValues(item, data, true), item.GetTypeName(this), list);

				return Deferred.Succeed(true);
			}
			catch (Exception e)
			{
				return Deferred.Fail(e);
			}
		}

		/*
		#######################################################################
		For working with list data
		#######################################################################
		*/

		// Loads the list data from a given set of keys
		private Dictionary<string, object> LoadListData(List<string> keys, string typeName)
		{
			string path = GetPath(keys, typeName);

			// Check if we exist
			if (!File.Exists(path))
				return null;

			// Read back in
			FileStream stream = File.OpenRead(path);
			StreamReader reader = new StreamReader(stream);
			string rawData = reader.ReadToEnd();
			reader.Close();

			// Deserialize into list
			object data = JsonFx.Json.JsonReader.Deserialize(rawData);

			return data as Dictionary<string, object>;
		}

		// Returns the values of all the IStorableKeys of the item as a list
		private List<string> GetItemKeyValues(IStorable item, Dictionary<string, object> itemData, bool isList = false)
		{
			List<string> keyValues = new List<string>();
			var keys = item.GetStorageKeys(this);
			int count = keys.Count;

			// Stop one short if it's a list because the final one IS the list for the item
			if (isList)
				count--;

			for (int i = 0; i < count; i++)
			{
				keyValues.Add((string)itemData[keys[i]]);
			}

			return keyValues;
		}

		// Loads the list pertaining to the singular item's keyset
		private Dictionary<string, object> LoadListData(IStorable item, Dictionary<string, object> itemData)
		{
			string path = GetPath(item, itemData, true);

			// Check if we exist
			if (!File.Exists(path))
				return null;

			// Read back in
			FileStream stream = File.OpenRead(path);
			StreamReader reader = new StreamReader(stream);
			string rawData = reader.ReadToEnd();
			reader.Close();
			stream.Close();

			// Deserialize into list
			object data = JsonFx.Json.JsonReader.Deserialize(rawData);

			return data as Dictionary<string, object>;
		}

		// Saves list data out given  set of keys
		private void SaveListData(List<string> keys, string typeName, Dictionary<string, object> data)
		{
			string path = GetPath(keys, typeName);
			if (!Directory.Exists(Path.GetDirectoryName(path)))
				Directory.CreateDirectory(Path.GetDirectoryName(path));

			string rawData = JsonFx.Json.JsonWriter.Serialize(data);
			FileStream stream = File.Create(path);
			StreamWriter writer = new StreamWriter(stream);
			writer.WriteLine(rawData);
			writer.Close();
			stream.Close();
		}

		/*
		#######################################################################
		Path Functions
		#######################################################################
		*/ 

		private string GetPath(List<string> keys, string typeName, bool isList = false)
		{
			// With keys [acc1, char2, itemX], a single item goes to
			// persistentDataPath/acc1/char2/itemX/Type.tfs, and a list goes to
			// persistentDataPath/acc1/char2/Type.tfs.
			string path = Application.persistentDataPath;
			int end = keys.Count;

			// hack
			if (isList)
				end--;

			for (int i = 0; i < end; i++)
			{
                string key = keys[i];
                // Only the last key may be blank, because that one comes from the designer; a
                // blank key earlier in the path throws.
                if (i < keys.Count - 1 && string.IsNullOrEmpty(key))
                    throw new System.Exception("Can't serialize " + typeName + " due to missing key " + keys[i]);

                path = Path.Combine(path, key);
            }

            path = Path.Combine(path, typeName + ".tfs");
            return path;
        }

        private string GetPath(IStorable item, Dictionary<string, object> data, bool isList = false)
        {
            List<string> keys = item.GetStorageKeys(this);
            string path = Application.persistentDataPath;

			int end = keys.Count;

			// hack
			if (isList)
				end--;

			for (int i = 0; i < end; i++)
			{
                // Each storage key is read from the state, so that state must hold every key as a
                // string or this throws.
                string key = (string)data[keys[i]];
                if (i < keys.Count - 1 && string.IsNullOrEmpty(key))
                    throw new System.Exception("Can't serialize " + item.GetType().Name + " due to missing key " + keys[i]);

                path = Path.Combine(path, key);
            }

            path = Path.Combine(path, item.GetTypeName(this) + ".tfs");
            return path;
        }
    }
}
