/*
 * Base for behaviours that are saved through the storage service and can be bound to a ValueHolder
 * under a name. By default it saves only the object's name, under the key "name", and restores
 * nothing, so subclasses extend both.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.Storage;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
    [CATegory("Uncategorized")]
    public class CATCustomMonoBehaviour : MonoBehaviour, IStorable
    {
        public bool persist;

        protected ValueHolder valueHolder;

        protected string nameSpaceName;

        /// <summary>
        /// Binds this behaviour to a holder. Value subclasses fire and subscribe to change events
        /// through it under nameSpaceName, and they skip those events while valueHolder is null.
        /// </summary>
        public void SetNameSpace(ValueHolder ns, string name)
        {
            valueHolder = ns;
            nameSpaceName = name;
        }

        public virtual string GetTypeName(IStorageService service)
        {
            return GetType().Name;
        }

        public virtual List<string> GetStorageKeys(IStorageService service)
        {
            return new List<string>()
            {
                "name"
            };
        }

        public virtual Dictionary<string, object> GetState(IStorageService service)
        {
            return new Dictionary<string, object>()
            {
                ["name"] = name
            };
        }

        public virtual void SetState(IStorageService service, Dictionary<string, object> state)
        {

        }
    }
}
