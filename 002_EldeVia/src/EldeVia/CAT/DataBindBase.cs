/*
 * Binds a UI object to a data context that flows down the hierarchy, and can show a tooltip on
 * hover. SetContext applies a context at once only when the object is active and started.
 * Otherwise it parks the context in setNewContext, and OnEnable or DelaySetContext applies it
 * later. Applying a context resolves bindTo to an owner and subscribes to its data bindings so
 * that a later change can retarget the owner. It then calls BindData and pushes the new context to
 * each child DataBindBase. Subclasses override BindData, call the base first and add their own
 * subscriptions to valueSubs, which every rebind discards.
 */
namespace EldeVia.CAT
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using EldeVia.CAT.Values;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;

    public class DataBindBase : CATComponent
    {
        public CATarget bindTo;
        public GameObjectValue tooltipPrefab;
        public StringValue tooltipText;
        public FloatValue tooltipDelay;
        public CATarget tooltipParent;
        public Vector3Value tooltipOffset;
        /// <summary>
        /// Current context, whose owner is the object resolved from bindTo; SetContext replaces it,
        /// while the owner-change callback mutates it in place.
        /// </summary>
        protected CATContext context;
        /// <summary>
        /// valueSubs are dropped on every BindData; bindSubs survive rebinding and are dropped only
        /// by SetContext, OnDisable or OnDestroy.
        /// </summary>
        protected List<EventSubscription> valueSubs = new List<EventSubscription>();
        protected List<EventSubscription> bindSubs = new List<EventSubscription>();
        protected List<GameObject> targets;
        protected bool started;
        /// <summary>
        /// Context received while inactive or before start and still waiting to be applied; null
        /// when nothing is pending.
        /// </summary>
        protected CATContext setNewContext;
        private bool pointerOver;
        private GameObject tooltip;

        public bool IsTooltipOpen
        {
            get { return this.tooltip != null; }
        }

        /// <summary>
        /// Resolves bindTo against the live context and falls back to a pending one, so it can
        /// answer before that context has been applied.
        /// </summary>
        public GameObject Binding
        {
            get
            {
                if (this.context == null)
                {
                    if (this.setNewContext != null)
                    {
                        return this.bindTo.First(this.setNewContext);
                    }
                    return null;
                }
                return this.bindTo.First(this.context);
            }
        }

        /// <summary>
        /// Handles three cases: when inactive it only parks the context for OnEnable; when active
        /// but not yet started it parks it and retries at end of frame; otherwise it rebinds now.
        /// </summary>
        public virtual void SetContext(CATContext newContext)
        {
            if (this.gameObject.activeInHierarchy == false)
            {
                this.setNewContext = newContext;
                return;
            }

            if (this.started == false)
            {
                this.setNewContext = newContext;
                this.StartCoroutine(this.DelaySetContext());
                return;
            }

            // Clearing the pending context first stops DelaySetContext from applying it a second
            // time.
            this.setNewContext = null;
            var owner = this.bindTo.First(newContext);
            for (int i = 0; i < this.bindSubs.Count; ++i)
            {
                if (this.bindSubs[i] != null)
                {
                    this.bindSubs[i].Unsubscribe();
                }
            }
            this.bindSubs.Clear();
            if (this.bindTo.DataBindings != null)
            {
                for (int i = 0; i < this.bindTo.DataBindings.Count; ++i)
                {
                    // Each data binding on bindTo is watched under its reference name, so a new
                    // value moves the owner without a full SetContext.
                    this.bindSubs.Add(this.bindTo.DataBindings[i].Subscribe(this.bindTo.referenceName, (obj) =>
                    {
                        // The owner becomes the data itself when it is a GameObject, the first
                        // entry of a non-empty list, or a component's GameObject; any other data
                        // keeps the old owner but still rebinds and refreshes the children.
                        if (obj.data is GameObject)
                        {
                            this.context.owner = obj.data as GameObject;
                        }
                        else if (obj.data is List<GameObject> &&
                                 (obj.data as List<GameObject>).Count > 0)
                        {
                            this.context.owner = (obj.data as List<GameObject>)[0];
                        }
                        else if (obj.data is Component)
                        {
                            this.context.owner = (obj.data as Component).gameObject;
                        }
                        this.BindData();
                        this.FilterChildren<DataBindBase>((binding) =>
                        {
                            binding.SetContext(this.context);
                            return false;
                        }, false);
                    }));
                }
            }

            // The new context chains to the incoming one with the resolved owner, and it is built
            // before BindData so that the bindings read it.
            this.context = new CATContext(newContext, owner);
            this.BindData();

            this.FilterChildren<DataBindBase>((binding) =>
            {
                binding.SetContext(this.context);
                return false;
            }, true);
        }

        /// <summary>
        /// OnDisable drops all subscriptions, so enabling again must reapply a context. It tries a
        /// pending one first, then the parent DataBindBase's context when bindTo resolves nothing,
        /// and otherwise the current one.
        /// </summary>
        private void OnEnable()
        {
            this.started = true;
            if (this.setNewContext != null)
            {
                this.SetContext(this.setNewContext);
                this.setNewContext = null;
            }
            else if (this.Binding == null)
            {
                var parent = this.transform.parent;
                if (parent != null)
                {
                    var db = this.transform.parent.GetComponent<DataBindBase>();
                    if (db != null)
                    {
                        if (db.context != null)
                        {
                            this.SetContext(db.context);
                        }
                    }
                }
            }
            else if (this.context != null)
            {
                this.SetContext(this.context);
            }
            else
            {
                this.context = new CATContext(this.gameObject);
                this.SetContext(this.context);
            }
        }

        protected virtual void OnDisable()
        {
            // Dropping bindSubs as well means nothing fires on this object while it is disabled.
            this.ClearSubs(true);
            this.started = false;
            this.pointerOver = false;
            if (this.tooltip != null)
            {
                GameObject.Destroy(this.tooltip);
                this.tooltip = null;
            }
        }

        public virtual void OnClose()
        {
        }

        /// <summary>
        /// Applies the context only if it is still pending at end of frame; an OnEnable or
        /// SetContext in between has already cleared it.
        /// </summary>
        protected IEnumerator DelaySetContext()
        {
            yield return new WaitForEndOfFrame();
            if (this.setNewContext != null)
            {
                this.SetContext(this.setNewContext);
            }
        }

        /// <summary>
        /// Discards the value subscriptions from the previous bind and, when a tooltip prefab
        /// resolves, hooks hover events at end of frame.
        /// </summary>
        protected virtual void BindData()
        {
            this.ClearSubs(false);

            if (this.tooltipPrefab.GetValue(this.context) != null)
            {
                this.StartCoroutine(this.WaitForBind());
            }
        }

        private IEnumerator WaitForBind()
        {
            yield return new WaitForEndOfFrame();
            // Looks for the nearest event manager on this object or a parent that is also a
            // CATEventManager; without one, hovering never shows the tooltip.
            var events = this.GetComponentInParent<IDataBindingEvents>() as CATEventManager;
            if (events != null)
            {
                this.valueSubs.Add(events.Subscribe("OnPointerEnter", this.OnPointerEnter));
                this.valueSubs.Add(events.Subscribe("OnPointerExit", this.OnPointerExit));
            }
            else
            {
                Debug.LogWarning("Unable to find databinding for tooltip.", this.gameObject);
            }
        }

        /// <summary>
        /// With a delay of 0.5 seconds, leaving after 0.3 clears pointerOver, so WaitTooltip shows
        /// nothing; with a delay of zero or less the tooltip opens at once.
        /// </summary>
        private void OnPointerEnter(CATEvent evt)
        {
            this.pointerOver = true;
            if (this.IsTooltipOpen)
            {
                return;
            }
            if (this.tooltipDelay.GetValue(this.context) > 0f)
            {
                this.StartCoroutine(this.WaitTooltip());
            }
            else
            {
                this.ShowTooltip();
            }
        }

        private IEnumerator WaitTooltip()
        {
            yield return new WaitForSeconds(this.tooltipDelay.GetValue(this.context));
            // Both flags are checked again after the wait, because the pointer may have left or
            // the tooltip may already be open.
            if (this.pointerOver && !this.IsTooltipOpen)
            {
                this.ShowTooltip();
            }
        }

        public void ShowTooltip()
        {
            Transform tooltipParent = null;
            // The parent target is resolved with this object as owner, so tooltipParent is
            // relative to the hovered object; if nothing resolves, the tooltip is created without
            // a parent.
            var owningContext = new CATContext(this.context, this.gameObject);
            var tooltipParentObject = this.tooltipParent.First(owningContext);
            if (tooltipParentObject != null)
            {
                tooltipParent = tooltipParentObject.transform;
            }
            this.tooltip = GameObject.Instantiate(this.tooltipPrefab.GetValue(this.context), tooltipParent);
            // Positioned at the screen-space mouse position plus the configured offset.
            this.tooltip.transform.position = Input.mousePosition + this.tooltipOffset.GetValue(this.context);

            // An empty text leaves the prefab's own text; any other text goes to the first Text
            // component found under the tooltip.
            if (this.tooltipText.GetValue(this.context) != string.Empty)
            {
                var tooltipText = this.tooltip.GetComponentInChildren<Text>();
                if (tooltipText != null)
                {
                    tooltipText.text = this.tooltipText.GetValue(this.context);
                }
            }

            // A DataBindBase on the tooltip root takes the context and passes it down itself;
            // without one, every DataBindBase found under the tooltip is given the context
            // directly.
            var tooltipBind = this.tooltip.GetComponent<DataBindBase>();
            if (tooltipBind != null)
            {
                tooltipBind.SetContext(this.context);
            }
            else
            {
                var otherTagBinds = this.tooltip.GetComponentsInChildren<DataBindBase>();
                foreach (var tb in otherTagBinds)
                {
                    tb.SetContext(this.context);
                }
            }
        }

        private void OnPointerExit(CATEvent evt)
        {
            this.pointerOver = false;
            if (this.tooltip != null)
            {
                GameObject.Destroy(this.tooltip);
                this.tooltip = null;
            }
        }

        /// <summary>
        /// Null entries are skipped; passing all also drops the bindTo subscriptions.
        /// </summary>
        protected void ClearSubs(bool all = false)
        {
            for (int i = 0; i < this.valueSubs.Count; ++i)
            {
                if (this.valueSubs[i] != null)
                {
                    this.valueSubs[i].Unsubscribe();
                }
            }
            this.valueSubs.Clear();
            if (all == true)
            {
                for (int i = 0; i < this.bindSubs.Count; ++i)
                {
                    if (this.bindSubs[i] != null)
                    {
                        this.bindSubs[i].Unsubscribe();
                    }
                }
                this.bindSubs.Clear();
            }
        }

        /// <summary>
        /// Returns data unchanged when it is already a T. A string comes from ToString, and an int
        /// or float comes from parsing that text, with 0 when parsing fails ("3.5" gives 0 as an
        /// int and 3.5 as a float). Any other type gives default(T).
        /// </summary>
        protected T CoerceData<T>(object data)
        {
            bool check = data is T;
            if (check == true)
            {
                return (T)data;
            }

            if (typeof(T) == typeof(string))
            {
                return (T)(object)data.ToString();
            }
            else if (typeof(T) == typeof(int))
            {
                int newData = 0;
                int.TryParse(data.ToString(), out newData);
                return (T)(object)newData;
            }
            else if (typeof(T) == typeof(float))
            {
                float newData = 0;
                float.TryParse(data.ToString(), out newData);
                return (T)(object)newData;
            }
            return default(T);
        }

        /// <summary>
        /// Stays passive under a parent DataBindBase or a grandparent UILayoutGroupDataBind, since
        /// those supply the context. A root object adopts a pending context as is, or else creates
        /// one owned by itself and applies it.
        /// </summary>
        protected virtual void Start()
        {
            this.started = true;
            if (this.transform.parent != null)
            {
                if (this.transform.parent.GetComponent<DataBindBase>() != null)
                {
                    return;
                }
                if (this.transform.parent.parent != null &&
                    this.transform.parent.parent.GetComponent<UILayoutGroupDataBind>() != null)
                {
                    return;
                }
            }

            if (this.setNewContext != null)
            {
                this.context = this.setNewContext;
            }
            else if (this.context == null)
            {
                this.context = new CATContext(this.gameObject);
                this.SetContext(this.context);
            }
        }

        private void OnDestroy()
        {
            this.ClearSubs(true);
        }
    }
}
