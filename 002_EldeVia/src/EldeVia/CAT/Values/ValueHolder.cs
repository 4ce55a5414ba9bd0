/*
 * Groups named value components under one GameObject, keeps them in scope by name, and saves or
 * loads their state through the storage service. Awake binds the children to this holder; with a
 * template, it also copies the template's storage settings and any missing children. Lookups check
 * scope first, then search the children by name. Once subscribed to change events, saving is
 * batched into one Save half a second later.
 */
using System;
using System.Collections.Generic;
using EldeVia.Storage;
using UnityEngine;

namespace EldeVia.CAT.Values {
    public class ValueHolder : CATEventManager, IStorable {
        public StorageLevel storageLevel = StorageLevel.None;
        public string storageKey;
        public ValueHolder template;

		private static ValueHolder globalValueHolder;
        private EventSubscription subscription;
        private DelayedCall queuedSaveCall;

		/// <summary>
		/// Created on first access as a new GameObject named Globals and kept across scene loads
		/// only in play mode. SetAsGlobal can replace it.
		/// </summary>
		public static ValueHolder Globals {
			get {
				if (globalValueHolder == null) {
					GameObject go = new GameObject("Globals", typeof(ValueHolder));
                    if (Application.isPlaying) {
                        GameObject.DontDestroyOnLoad(go);
                    }
                    globalValueHolder = go.GetComponent<ValueHolder>();
				}
				return globalValueHolder;
			}
		}

        public Dictionary<string, ICATValue> scope = new Dictionary<string, ICATValue>();

        protected override void Start() {
        }
        private void Awake() {
            // Each CATCustomMonoBehaviour on this object or below is bound under its own name.
            // Only the ICATValue ones enter scope, and a later duplicate name overwrites an
            // earlier one.
            foreach(var value in GetComponentsInChildren<CATCustomMonoBehaviour>()) {
                value.SetNameSpace(this, value.name);
                if (value is ICATValue) {
                    scope[value.name] = value as ICATValue;
                }
            }
            if (template == null) {
                return;
            }
            storageLevel = template.storageLevel;
            storageKey = template.storageKey;
            // Copies the template's direct children. A child with a CATCustomMonoBehaviour is
            // copied only if no same-named child exists here; any other child is always copied;
            // copies keep their names. The copies are made after the scope pass, so the indexer
            // finds them by child search.
            for (int j = 0; j < template.transform.childCount; j++) {
                var child = template.transform.GetChild(j);
                var holder = child.GetComponent<CATCustomMonoBehaviour>();
                if (holder != null) {
                    if (transform.Find(holder.name) == null) {
                        var go = Instantiate(holder, transform);
                        go.name = holder.name;
                    }
                } else {
                    var go = Instantiate(child, transform);
                    go.name = child.name;
                }
            }
        }
		/// <summary>
		/// The getter returns null when neither scope nor a child component of that name matches.
		/// The setter stores the value and rebinds it to this holder under the key.
		/// </summary>
		public ICATValue this[string key] {
			get {
                if (scope.ContainsKey(key)) {
                    return scope[key];
                }
                foreach(var value in GetComponentsInChildren<ICATValue>()) {
                    if (((value as MonoBehaviour)).name == key) {
                        return value;
                    }
                }
                return null;
			}
			set {
                scope[key] = value;
                value.SetNameSpace(this, key);
			}
		}

        private bool IsTypeof<T>(object t) {
            return t is T;
        }

        public string GetTypeName(IStorageService service) {
            return GetType().Name;
        }

        public List<string> GetStorageKeys(IStorageService service) {
            List<string> ret = StorageUtilities.GetGenericStorageKeys(storageLevel);
            ret.Add("storageKey");
            return ret;
        }

        /// <summary>
        /// Assigns a GUID storageKey on the first save so the record has a stable key. values maps
        /// each persistent child's name to its own state, so of several same-named children only
        /// the last is kept.
        /// </summary>
        public Dictionary<string, object> GetState(IStorageService service) {
            var ret = new Dictionary<string, object>();
            if (string.IsNullOrEmpty(storageKey)) {
                storageKey = Guid.NewGuid().ToString();
            }
            ret["storageKey"] = storageKey;
            var values = new Dictionary<string, object>();
            foreach(var cat in GetComponentsInChildren<CATCustomMonoBehaviour>()) {
                if (cat.persist) {
                    values[cat.name] = cat.GetState(service);
                }
            }
            ret["values"] = values;
            return ret;
        }

        /// <summary>
        /// Reads the storageKey and values entries that GetState writes. Children that are not
        /// persisted, or are missing from values, stay as they are.
        /// </summary>
        public void SetState(IStorageService service, Dictionary<string, object> state) {
            storageKey = (string)state["storageKey"];
            var values = state["values"] as Dictionary<string, object>;
            foreach(var cat in GetComponentsInChildren<CATCustomMonoBehaviour>()) {
                if (!cat.persist || !values.ContainsKey(cat.name)) {
                    continue;
                }
                cat.SetState(service, values[cat.name] as Dictionary<string, object>);
            }
        }

        public bool ContainsKey(string key) {
            if (scope.ContainsKey(key)) {
                return true;
            }
            foreach(var value in GetComponentsInChildren<ICATValue>()) {
                if (((value as MonoBehaviour)).name == key) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// With storage enabled, any GlobalChanged event queues a save of this holder.
        /// </summary>
        public void SetAsGlobal() {
            globalValueHolder = this;
            if (storageLevel != StorageLevel.None) {
                subscription = SubscribeGlobal("GlobalChanged", (evt) => {
                    QueueSave();
                });
            }
        }

        /// <summary>
        /// Keeps at most one save pending. Calls during the 0.5 s delay are dropped, and the
        /// delayed call skips saving if Save has already cleared queuedSaveCall.
        /// </summary>
        public void QueueSave() {
            if (storageLevel == StorageLevel.None) {
                return;
            }
            if (queuedSaveCall != null) {
                return;
            }
            var conductor = Conductor.GetConductor();
            if (conductor == null) {
                return;
            }
            queuedSaveCall = conductor.CallLater((param) => {
                if (queuedSaveCall == null) {
                    return;
                }
                Save();
            }, 0.5f);
        }

        /// <summary>
        /// Clears the pending marker so later changes can queue again, and fails without a
        /// conductor or storage service. On first use it subscribes to ValueChanged, so later edits
        /// queue saves.
        /// </summary>
        public Deferred Save() {
            if (storageLevel == StorageLevel.None) {
                return Deferred.Succeed(true);
            }
            if (queuedSaveCall != null) {
                queuedSaveCall = null;
            }
            var conductor = Conductor.GetConductor();
            if (conductor == null) {
                return Deferred.Fail(new Exception("No storage service."));
            }
            var storageService = conductor.GetLocalServiceByInterface<IStorageService>();
            if (storageService == null) {
                return Deferred.Fail(new Exception("No storage service."));
            }
            if (subscription == null) {
                subscription = Subscribe("ValueChanged", (evt) => {
                    QueueSave();
                });
            }

            return storageService.Save(this);
        }

        /// <summary>
        /// Unlike Save, a missing conductor or service succeeds with false. The keys are the
        /// generic ones for storageLevel plus storageKey, and the result is loaded into this
        /// GameObject.
        /// </summary>
        public Deferred Load() {
            var conductor = Conductor.GetConductor();
            if (conductor == null) {
                return Deferred.Succeed(false);
            }
            var storageService = conductor.GetLocalServiceByInterface<IStorageService>();
            if (storageService == null) {
                return Deferred.Succeed(false);
            }
            if (storageLevel == StorageLevel.None) {
                return Deferred.Succeed(true);
            }
            var keys = StorageUtilities.GenerateGenericStorageKeys(storageLevel);
            keys.Add(storageKey);
            if (subscription == null) {
                subscription =
                Subscribe("ValueChanged", (evt) => {
                    QueueSave();
                });
            }
            return storageService.Load<ValueHolder>(keys, gameObject);
        }

        public override List<ValidationResult> Validate() {
            return base.Validate();
        }

	}
}
