/*
 * A subscription tied to a CATValue<T> binding. Unsubscribe removes the callback from that value
 * once, then clears both references, so a second call does nothing.
 */
namespace EldeVia.CAT.Values {
    public class BindingEventSubscription<T> : EventSubscription {

        private CATValue<T> value;

        public BindingEventSubscription(System.Action<CATEvent> cb, bool one, string eName, CATValue<T> mgr) {
            callback = cb;
            once = one;
            eventName = eName;
            value = mgr;
        }

        public override void Unsubscribe() {
            if (value != null) {
                value.RemoveBindingCallback(callback);
            }
            value = null;
            callback = null;
        }
    }
}
