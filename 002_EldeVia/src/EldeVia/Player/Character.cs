namespace EldeVia.Player
{
    using System;
    using System.Collections.Generic;
    using EldeVia.Storage;
    using UnityEngine;

    /// <summary>
    /// Serializable Character type.
    /// </summary>
    [Serializable]
    public class Character : IStorable
    {
        /// <summary>
        /// The character name.
        /// </summary>
        public string name;

        /// <inheritdoc/>
        virtual public string GetTypeName(IStorageService service)
        {
            return GetType().Name;
        }

        /// <inheritdoc/>
        virtual public List<string> GetStorageKeys(IStorageService service)
        {
            // Character keys are the account-level generic keys followed by the name, so
            // characters are stored per account.
            List<string> keys = StorageUtilities.GetGenericStorageKeys(StorageLevel.Account);

            keys.Add("name");

            return keys;
        }

        /// <inheritdoc/>
        virtual public Dictionary<string, object> GetState(IStorageService service)
        {
            Dictionary<string, object> state = new Dictionary<string, object>();

            // An empty name gets a new GUID so the storage key is never empty; this changes the
            // character's visible name.
            if (string.IsNullOrEmpty(name))
            {
                name = Guid.NewGuid().ToString();
            }

            state["name"] = name;
            StorageUtilities.AddGenericStorageKeys(StorageLevel.Account, state);

            return state;
        }

        /// <inheritdoc/>
        public void SetState(IStorageService service, Dictionary<string, object> state)
        {
            // A missing "name" key throws KeyNotFoundException and a non-string value throws
            // InvalidCastException.
            name = (string)state["name"];
        }

        /// <summary>
        /// Convenience method for saving the character with the current <see cref="IStorageService"/>.
        /// </summary>
        /// <returns>The deferred result of the save operation.</returns>
        public Deferred Save()
        {
            Conductor conductor = Conductor.GetConductor();

            if (conductor == null)
            {
                return Deferred.Fail(new Exception("No storage service."));
            }

            IStorageService store = conductor.GetLocalServiceByInterface<IStorageService>();

            if (store == null)
            {
                return Deferred.Fail(new Exception("No storage service."));
            }

            return store.Save(this);
        }

        /// <summary>
        /// Convenience method for loading a <see cref="Character"/> with a given name.
        /// </summary>
        /// <param name="name">The name of the character to load.</param>
        /// <returns>The deferred result of the load operation.</returns>
        public static Deferred Load(string name)
        {
            Conductor conductor = Conductor.GetConductor();

            if (conductor == null)
            {
                return Deferred.Fail(new Exception("No storage service."));
            }

            IStorageService store = conductor.GetLocalServiceByInterface<IStorageService>();

            if (store == null)
            {
                return Deferred.Fail(new Exception("No storage service."));
            }

            // The key list is built as in GetStorageKeys, with the account-level keys followed by
            // the name, so it finds what Save wrote.
            List<string> keys = StorageUtilities.GenerateGenericStorageKeys(StorageLevel.Account);
            keys.Add(name);

            return store.Load<Character>(keys, null, false, null);
        }
    }
}
