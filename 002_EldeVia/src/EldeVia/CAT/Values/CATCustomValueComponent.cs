using UnityEngine;
using System.Linq;

namespace EldeVia.CAT.Values
{
    [CATegory("Custom")]
    /// <summary>
    /// base value that others extend from
    /// </summary>
    /// <typeparam name="T">data type this value is dealing with</typeparam>
    public class CATCustomValueComponent<T> : CATCustomMonoBehaviour, ICATValue<T>
    {
        public System.Type GetValueType()
        {
            return typeof(T);
        }

        public object GetGenericValue(CATContext context)
        {
            return GetValue(context);
        }

        public void SetGenericValue(CATContext context, object val)
        {
            SetValue(context, (T)val);
        }

        /// <summary>
        /// called by inheriting class to get the value
        /// </summary>
        /// <returns>value associated with this value component</returns>
        public virtual T GetValue(CATContext context)
        {
            return default(T);
        }

        /// <summary>
        /// called by inheriting class to set the value
        /// </summary>
        /// <param name="val">the new value for this component</param>
        public virtual void SetValue(CATContext context, T val)
        {

        }

        /// <summary>
        /// Global values raise global events. Holder values raise events under the namespaced name
        /// and also a ValueChanged event.
        /// </summary>
        public void MarkChanged(CATContext context)
        {
            if (valueHolder == null)
            {
                return;
            }
            if (ValueHolder.Globals == valueHolder)
            {
                CATEventManager.FireGlobalEvent(valueHolder.gameObject, nameSpaceName, GetValue(context));
                CATEventManager.FireGlobalEvent(valueHolder.gameObject, "GlobalChanged", name);
            }
            else
            {
                valueHolder.FireEvent(nameSpaceName, GetValue(context));
                valueHolder.FireEvent("ValueChanged", name);
            }
        }

        /// <summary>
        /// Returns null without a holder, which is why callers skip null subscriptions. This
        /// subscribes by nameSpaceName, the same name MarkChanged fires by.
        /// </summary>
        public virtual EventSubscription Subscribe(CATContext context, System.Action<CATEvent> callback, bool once = false)
        {
            if(valueHolder == null)
            {
                return null;
            }
            return valueHolder.Subscribe(nameSpaceName, callback, once);
        }
    }
}
