namespace EldeVia.Player
{
    using System;
    using System.Collections.Generic;
    using EldeVia.Storage;
    using UnityEngine;

    /// <summary>
    /// Serializable Account type.
    /// </summary>
    [Serializable]
    public class Account : IStorable
    {
        /// <summary>
        /// The account username.
        /// </summary>
        public string username;

        /// <summary>
        /// The account password.
        /// </summary>
        public string password;

        /// <summary>
        /// The account's email address.
        /// </summary>
        public string email;

        /// <summary>
        /// The account's nickname.
        /// </summary>
        public string nickname;

        /// <inheritdoc/>
        virtual public string GetTypeName(IStorageService service)
        {
            return GetType().Name;
        }

        /// <inheritdoc/>
        virtual public List<string> GetStorageKeys(IStorageService service)
        {
            // The username alone identifies the stored account, so it must stay unique and stable.
            return new List<string>() {"username"};
        }

        /// <inheritdoc/>
        virtual public Dictionary<string, object> GetState(IStorageService service)
        {
            Dictionary<string, object> state = new Dictionary<string, object>();

            // An empty username gets a new GUID so the storage key is never empty; this mutates
            // the account as a side effect of reading state.
            if (string.IsNullOrEmpty(username))
            {
                username = Guid.NewGuid().ToString();
            }

            state["username"] = username;
            state["password"] = password;
            state["email"] = email;
            state["nickname"] = nickname;

            return state;
        }

        /// <inheritdoc/>
        virtual public void SetState(IStorageService service, Dictionary<string, object> state)
        {
            // Every key must be present and hold a string or null; a missing key throws
            // KeyNotFoundException and another type throws InvalidCastException.
            username = (string)state["username"];
            password = (string)state["password"];
            email = (string)state["email"];
            nickname = (string)state["nickname"];
        }

        /// <summary>
        /// Convenience method for saving the account with the current <see cref="IStorageService"/>.
        /// </summary>
        /// <returns>The deferred result of the save operation.</returns>
        public Deferred Save()
        {
            // Both failure paths give the same message, so callers cannot tell a missing conductor
            // from a missing store.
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
    }
}
