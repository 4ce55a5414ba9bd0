/*
 * Stores a T in a serialized field. SetValue notifies and saves through the bound holder, and
 * storage writes and reads the field under the key "value".
 */
using UnityEngine;
using System.Collections.Generic;
using EldeVia.Storage;

namespace EldeVia.CAT.Values
{
	//value holder for generic value components
    /// <typeparam name="T">type of data to be managed by this component</typeparam>
    [CATegory("Generic")]
	public class CATGenericValueComponent<T> : CATCustomValueComponent<T>
    {
        public T value;

        public override T GetValue(CATContext context)
        {
            return value;
        }

		/// <summary>
		/// With a holder, this fires under nameSpaceName, then fires ValueChanged carrying
		/// nameSpaceName, queues a holder save and, unless storage is ValueOnly, queues a save on a
		/// StateMachine beside the holder. Without a holder only the field changes.
		/// </summary>
		public override void SetValue(CATContext context, T val)
		{
			value = val;
			if(valueHolder != null)
			{
				valueHolder.FireEvent(nameSpaceName, val);
				valueHolder.FireEvent("ValueChanged", nameSpaceName);

				valueHolder.QueueSave();

				if (valueHolder.storageLevel != ValueStorageLevel.ValueOnly)
				{
					StateMachine stateMachine = valueHolder.GetComponent<StateMachine>();
					if (stateMachine != null)
					{
						stateMachine.QueueSave();
					}
				}
			}
		}

        /// <summary>
        /// Saving also fires the change event on the holder again.
        /// </summary>
        public override Dictionary<string, object> GetState(IStorageService service)
        {
            Dictionary<string, object> state = base.GetState(service);
            state["value"] = value;
            if(valueHolder != null)
            { 
                valueHolder.FireEvent(nameSpaceName, value);
            }
            return state;
        }

        /// <summary>
        /// Unboxes straight to T, so the saved object must be exactly that type.
        /// </summary>
        public override void SetState(IStorageService service, Dictionary<string, object> state)
        {
            value = (T)state["value"];
        }
    }
}
