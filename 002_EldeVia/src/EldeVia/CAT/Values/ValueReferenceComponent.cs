/*
 * Exposes a ValueReference as a typed value. Gets and sets pass straight to the reference, while
 * change notifications and subscriptions go through the owning holder under this component's
 * namespace name.
 */
using UnityEngine;

namespace EldeVia.CAT.Values {
    [CATegory("Custom")]
    public class ValueReferenceComponent<T> : CATCustomMonoBehaviour, ICATValue<T> {

        public ValueReference value;

        public System.Type GetValueType() {
            return typeof(T);
        }

        public object GetGenericValue(CATContext context) {
            return GetValue(context);
        }

        public void SetGenericValue(CATContext context, object val) {
            SetValue(context, (T)val);
        }

		public virtual T GetValue(CATContext context) {
            return value.GetValue<T>(context);
        }
		public virtual void SetValue(CATContext context, T val) {
            value.SetValue<T>(context, val);
        }

        /// <summary>
        /// On the Globals holder both events fire globally, and GlobalChanged is the event
        /// SetAsGlobal listens to. Other holders get local events, where ValueChanged is the one
        /// Save and Load listen to. With no holder, nothing fires.
        /// </summary>
        public void MarkChanged(CATContext context) {
            if (valueHolder != null) {
                if (ValueHolder.Globals == valueHolder) {
                    CATEventManager.FireGlobalEvent(valueHolder.gameObject, nameSpaceName, GetValue(context));
                    CATEventManager.FireGlobalEvent(valueHolder.gameObject, "GlobalChanged", name);
                } else {
                    valueHolder.FireEvent(nameSpaceName, GetValue(context));
                    valueHolder.FireEvent("ValueChanged", name);
                }
            }
        }

		public virtual EventSubscription Subscribe(CATContext context, System.Action<CATEvent> callback, bool once = false) {
            if (valueHolder != null) {
                return valueHolder.Subscribe(nameSpaceName, callback, once);
            }
            return null;
        }
    }
}
