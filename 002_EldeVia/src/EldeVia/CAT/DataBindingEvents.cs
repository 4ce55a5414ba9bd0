/*
 * Tracks members reached by dotted paths on components and fires an event named after the path
 * when a value changes. DataBindingEvents keeps one DataBinding per component and path, created on
 * the first BindData. It checks them every Update, every FixedUpdate or from a timed coroutine,
 * and only while it has subscribers. Each DataBinding walks its path by reflection and caches
 * every value on the way; a CATEventManager met on the path is subscribed, so its events force an
 * immediate refresh. DataBindingEvents<T> is a separate manager that wraps one component of type T
 * and forwards pointer enter and exit as named events.
 */
namespace EldeVia.CAT
{
    using System.Reflection;
    using System.Collections;
    using System.Collections.Generic;
    using EldeVia.CAT.Extensions;
    using EldeVia.CAT.Values;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.Events;
    using UnityEngine.UI;

    /// <summary>
    /// Base for event managers tied to one component of type T on the same GameObject; subclasses
    /// name their event and fire it with that component.
    /// </summary>
    public abstract class DataBindingEvents<T> : CATEventManager, IPointerEnterHandler, IPointerExitHandler, IDataBindingEvents
    {
        protected T source;

        public T eventComponent
        {
            get { return this.source; }
        }

        public abstract string EventName
        {
            get;
        }

        /// <summary>
        /// Caches the T component from this GameObject; subclasses read source only after calling
        /// this base Awake.
        /// </summary>
        protected virtual void Awake()
        {
            this.source = this.GetComponent<T>();
        }

        protected override void Start() { }

        /// <summary>
        /// Forwards hover as the events OnPointerEnter and OnPointerExit, which DataBindBase
        /// subscribes to for its tooltip.
        /// </summary>
        public void OnPointerEnter(PointerEventData eventData)
        {
            this.FireEvent("OnPointerEnter", eventData);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            this.FireEvent("OnPointerExit", eventData);
        }
    }

    /// <summary>
    /// One watched path on a component, such as "stats.health". For each path segment, memberInfos
    /// holds the member found and propertyValues holds the value last read.
    /// </summary>
    [System.Serializable]
    public class DataBinding
    {
        public Component component;
        public List<MemberInfo> memberInfos;
        public List<object> propertyValues;
        public string propertyName;

        /// <summary>
        /// Runs parallel to memberInfos, with a null entry for each segment whose value is not an
        /// event manager.
        /// </summary>
        private List<EventSubscription> subs;
        private string[] splitName;
        private DataBindingEvents manager;

        public DataBinding(Component c, string propertyName, DataBindingEvents manager)
        {
            this.component = c;
            this.propertyName = propertyName;
            this.splitName = propertyName.Split('.');
            this.manager = manager;
            this.resetBinding();
        }

        /// <summary>
        /// Rebuilds the caches from the component. Each segment is looked up as a public field,
        /// then a property, then a method, and a parameterless method is invoked for its value. The
        /// walk stops at the first null value or missing member, so the lists can be shorter than
        /// the path.
        /// </summary>
        private void resetBinding()
        {
            var current = this.component as object;
            this.memberInfos = new List<MemberInfo>();
            this.propertyValues = new List<object>();

            // Old subscriptions are dropped before the walk, so a replaced intermediate object
            // stops notifying this binding.
            if (this.subs != null)
            {
                for (int j = 0; j < this.subs.Count; ++j)
                {
                    if (this.subs[j] != null)
                    {
                        this.subs[j].Unsubscribe();
                    }
                }
            }

            // With no component the caches stay empty, and Value then returns null.
            if (this.component == null || this.component.gameObject == null)
            {
                return;
            }
            this.subs = new List<EventSubscription>();
            for (int i = 0; i < this.splitName.Length; ++i)
            {
                // Reached only when i is 1 or more, since the component itself is already known to
                // be non-null.
                if (current == null)
                {
                    Debug.LogWarning("Databinding: " + this.splitName[i - 1] + " is null. " + this.propertyName + " on " + this.component, this.component.gameObject);
                    break;
                }
                EventSubscription sub = null;
                var currentType = current.GetType();
                var memberInfo = (MemberInfo)currentType.GetField(this.splitName[i]);
                if (memberInfo == null)
                {
                    memberInfo = (MemberInfo)currentType.GetProperty(this.splitName[i]);
                }
                if (memberInfo == null)
                {
                    memberInfo = currentType.GetMethod(this.splitName[i]);
                }
                if (memberInfo == null)
                {
                    Debug.LogWarning("Databinding: Couldn't find attribute " + this.splitName[i] + " on " + current, this.component.gameObject);
                    break;
                }
                this.memberInfos.Add(memberInfo);

                object value = null;
                if (memberInfo is FieldInfo)
                {
                    value = (memberInfo as FieldInfo).GetValue(current);
                }
                else if (memberInfo is PropertyInfo)
                {
                    value = (memberInfo as PropertyInfo).GetValue(current, null);
                }
                else if (memberInfo is MethodInfo)
                {
                    var methodInfo = memberInfo as MethodInfo;
                    // A method that takes parameters yields a null value, which ends the walk at
                    // the next segment.
                    if (methodInfo.GetParameters().Length == 0)
                    {
                        value = methodInfo.Invoke(current, null);
                    }
                }
                else
                {
                    Debug.LogWarning("Databinding: Couldn't figure out attribute " + this.splitName[i] + " on " + current);
                }

                // An event manager on the path is subscribed under the segment's name, and that
                // event makes OnChange rebuild the binding and fire again.
                if (value is CATEventManager)
                {
                    sub = (value as CATEventManager).Subscribe(this.splitName[i], this.OnChange);
                }

                this.propertyValues.Add(value);
                this.subs.Add(sub);
                current = value;
            }

            // The last value is cached as Value reads it, unwrapped, so CheckValue compares like
            // with like.
            var last = this.propertyValues.Count - 1;
            if (last >= 0 && this.propertyValues[last] is ICATValue)
            {
                this.propertyValues[last] = (this.propertyValues[last] as ICATValue).GetGenericValue(new CATContext());
            }
        }

        private void OnChange(CATEvent evt)
        {
            this.MarkChanged(this.manager);
        }

        /// <summary>
        /// Reads only the last segment, from the cached parent value or, for a one-segment path,
        /// from the component. A replaced intermediate object is therefore caught only by the full
        /// walk in CheckValue.
        /// </summary>
        public object Value
        {
            get
            {
                if (this.memberInfos.Count == 0)
                {
                    return null;
                }
                object currentObject = this.component as object;
                if (this.propertyValues.Count > 1)
                {
                    currentObject = this.propertyValues[this.propertyValues.Count - 2];
                }

                object value = null;
                if (this.memberInfos[this.memberInfos.Count - 1] is FieldInfo)
                {
                    value = (this.memberInfos[this.memberInfos.Count - 1] as FieldInfo).GetValue(currentObject);
                }
                else if (this.memberInfos[this.memberInfos.Count - 1] is PropertyInfo)
                {
                    value = (this.memberInfos[this.memberInfos.Count - 1] as PropertyInfo).GetValue(currentObject, null);
                }
                else if (this.memberInfos[this.memberInfos.Count - 1] is MethodInfo)
                {
                    var methodInfo = this.memberInfos[this.memberInfos.Count - 1] as MethodInfo;
                    if (methodInfo.GetParameters().Length == 0)
                    {
                        value = methodInfo.Invoke(currentObject, null);
                    }
                }

                if (value is ICATValue)
                {
                    return ((value as ICATValue).GetGenericValue(new CATContext()));
                }
                return value;
            }
            // Caches the value first, then writes it only to a field or writable property whose
            // declared type is exactly the value's runtime type. An int given for a float field is
            // cached but not written, and a method segment is never written.
            set
            {
                if (this.memberInfos.Count == 0)
                {
                    return;
                }
                object currentObject = this.component as object;
                if (this.propertyValues.Count > 1)
                {
                    currentObject = this.propertyValues[this.propertyValues.Count - 2];
                }

                this.propertyValues[this.propertyValues.Count - 1] = value;

                if (this.memberInfos[this.memberInfos.Count - 1] is FieldInfo)
                {
                    var fieldInfo = this.memberInfos[this.memberInfos.Count - 1] as FieldInfo;
                    if (value != null && fieldInfo.FieldType == value.GetType())
                    {
                        (this.memberInfos[this.memberInfos.Count - 1] as FieldInfo).SetValue(currentObject, value);
                    }
                }
                else if (this.memberInfos[this.memberInfos.Count - 1] is PropertyInfo)
                {
                    var propertyInfo = this.memberInfos[this.memberInfos.Count - 1] as PropertyInfo;
                    if ((this.memberInfos[this.memberInfos.Count - 1] as PropertyInfo).CanWrite &&
                        value != null && (propertyInfo.PropertyType == value.GetType()))
                    {
                        (this.memberInfos[this.memberInfos.Count - 1] as PropertyInfo).SetValue(currentObject, value, null);
                    }
                }
            }

        }

        /// <summary>
        /// First compares a fresh read of the last segment with the cache and fires on any
        /// difference. Otherwise, for a multi-segment path or a null value, it walks the whole
        /// chain again from the component. At the first segment that differs it rebuilds the
        /// binding and fires. For "player.name", replacing player with an object of the same name
        /// passes the first test but is caught by the walk, which also resubscribes.
        /// </summary>
        public void CheckValue(DataBindingEvents eventManager)
        {
            var value = this.Value;

            if (value != null && (value.CheckEquals(this.propertyValues[this.propertyValues.Count - 1])) == false)
            {
                this.propertyValues[this.propertyValues.Count - 1] = value;
                eventManager.FireEvent(this.propertyName, this.propertyValues[this.propertyValues.Count - 1]);
            }
            else
            {
                if (this.propertyValues.Count > 1 || value == null)
                {
                    var currentObject = this.component as object;
                    bool changed = false;
                    for (int i = 0; i < this.memberInfos.Count; ++i)
                    {
                        var memberInfo = this.memberInfos[i];
                        var oldValue = this.propertyValues[i];
                        object newValue = null;
                        if (memberInfo is FieldInfo)
                        {
                            newValue = (memberInfo as FieldInfo).GetValue(currentObject);
                        }
                        else if (memberInfo is PropertyInfo)
                        {
                            newValue = (memberInfo as PropertyInfo).GetValue(currentObject, null);
                        }
                        else if (memberInfo is MethodInfo)
                        {
                            var methodInfo = memberInfo as MethodInfo;
                            if (methodInfo.GetParameters().Length == 0)
                            {
                                newValue = methodInfo.Invoke(currentObject, null);
                            }
                        }

                        // The raw value feeds the next segment; only the comparison uses the
                        // unwrapped last value.
                        currentObject = newValue;
                        if (i == this.memberInfos.Count - 1 && newValue is ICATValue)
                        {
                            newValue = (newValue as ICATValue).GetGenericValue(new CATContext());
                        }

                        if (this.propertyValues[i] != null &&
                            this.propertyValues[i].Equals(newValue) == false)
                        {
                            changed = true;
                            break;
                        }
                        else if (this.propertyValues[i] == null)
                        {
                            if (newValue != null)
                            {
                                changed = true;
                                break;
                            }
                        }
                    }

                    if (changed == true)
                    {
                        this.resetBinding();
                        eventManager.FireEvent(this.propertyName, this.propertyValues[this.propertyValues.Count - 1]);
                    }
                }
            }
        }

        /// <summary>
        /// Forces a rebuild and fires without comparing, with null when the path resolved nothing.
        /// </summary>
        public void MarkChanged(DataBindingEvents eventManager)
        {
            this.resetBinding();
            eventManager.FireEvent(this.propertyName, this.propertyValues.Count > 0 ? this.propertyValues[this.propertyValues.Count - 1] : null);
        }
    }

    /// <summary>
    /// Owns the bindings of one object and decides how often they are polled; frequency only moves
    /// to a lower enum value until Reset.
    /// </summary>
    public class DataBindingEvents : CATEventManager
    {
        public List<DataBinding> bindings = new List<DataBinding>();
        public BindingCheckFrequency frequency = BindingCheckFrequency.EveryTenMinutes;

        private bool running = false;

        protected override void Start() { }

        /// <summary>
        /// Restores the defaults and drops every subscriber and binding.
        /// </summary>
        public void Reset()
        {
            this.callbacks = new Dictionary<string, List<EventSubscription>>();
            this.bindings = new List<DataBinding>();
            this.frequency = BindingCheckFrequency.EveryTenMinutes;
            this.running = false;
        }

        /// <summary>
        /// Returns the current value of the path and registers it for change checks, reusing any
        /// binding with the same component and path. Some components, matched by name or type, are
        /// set to Never. A request with a lower frequency value than the current one replaces it.
        /// </summary>
        public object BindData(Component c, string propertyName, BindingCheckFrequency freq)
        {
            if (c.name == "TreatfighterGameService")
            {
                freq = BindingCheckFrequency.Never;
            }
            else if (c is ObjectHolderComponent)
            {
                freq = BindingCheckFrequency.Never;
            }
            else if (c is TournamentComponent)
            {
                freq = BindingCheckFrequency.Never;
            }

            if (freq < this.frequency)
            {
                this.frequency = freq;
            }

            // The running flag prevents a second coroutine; the Update and FixedUpdate modes are
            // served by the message methods below.
            if (this.running == false &&
                this.frequency != BindingCheckFrequency.Update &&
                this.frequency != BindingCheckFrequency.FixedUpdate &&
                this.frequency != BindingCheckFrequency.Never)
            {
                this.StartCoroutine(this.RunChecks());
            }

            for (int i = 0; i < this.bindings.Count; ++i)
            {
                if (this.bindings[i].component == c && this.bindings[i].propertyName == propertyName)
                {
                    return this.bindings[i].Value;
                }
            }

            var bind = new DataBinding(c, propertyName, this);
            this.bindings.Add(bind);
            return bind.Value;
        }

        /// <summary>
        /// Waits according to the current frequency, read again on each pass, and then checks. The
        /// loop ends when the mode becomes untimed or when subscribers have come and gone. It also
        /// ends when none have appeared by the fourth pass, where iterations is 3 and the break is
        /// taken.
        /// </summary>
        private IEnumerator RunChecks()
        {
            this.running = true;
            bool hadTargets = false;
            int iterations = 0;
            while (this.running == true &&
                   this.frequency != BindingCheckFrequency.Update &&
                   this.frequency != BindingCheckFrequency.FixedUpdate &&
                   this.frequency != BindingCheckFrequency.Never)
            {
                switch (this.frequency)
                {
                    case BindingCheckFrequency.EndOfFrame:
                        yield return new WaitForEndOfFrame();
                        break;
                    case BindingCheckFrequency.EveryFifteenSeconds:
                        yield return new WaitForSeconds(15f);
                        break;
                    case BindingCheckFrequency.EveryFiveMinutes:
                        yield return new WaitForSeconds(300f);
                        break;
                    case BindingCheckFrequency.EveryMinute:
                        yield return new WaitForSeconds(60f);
                        break;
                    case BindingCheckFrequency.EverySecond:
                        yield return new WaitForSeconds(1f);
                        break;
                    case BindingCheckFrequency.EveryFiveSeconds:
                        yield return new WaitForSeconds(5f);
                        break;
                    case BindingCheckFrequency.EveryTwoSeconds:
                        yield return new WaitForSeconds(2f);
                        break;
                    case BindingCheckFrequency.EveryTenMinutes:
                        yield return new WaitForSeconds(600f);
                        break;
                    case BindingCheckFrequency.EveryTenSeconds:
                        yield return new WaitForSeconds(10f);
                        break;
                    case BindingCheckFrequency.EveryThirtySeconds:
                        yield return new WaitForSeconds(30f);
                        break;
                    case BindingCheckFrequency.FiveTimesPerSecond:
                        yield return new WaitForSeconds(1f / 5f);
                        break;
                    case BindingCheckFrequency.TenTimesPerSecond:
                        yield return new WaitForSeconds(1f / 10f);
                        break;
                    case BindingCheckFrequency.TwicePerSecond:
                        yield return new WaitForSeconds(1f / 2f);
                        break;
                }
                this.Check();
                if (this.callbacks.Count > 0)
                {
                    if (hadTargets == false)
                    {
                        hadTargets = true;
                    }
                }
                else if (hadTargets == true || iterations > 2)
                {
                    break;
                }
                iterations++;
            }
            this.running = false;
        }

        public bool HasBinding(string propertyName)
        {
            for (int i = 0; i < this.bindings.Count; ++i)
            {
                if (this.bindings[i].propertyName == propertyName)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Matches the exact path and any path below it: "player" refreshes "player.name" but not
        /// "playerName".
        /// </summary>
        public void MarkChanged(string propertyName)
        {
            for (int i = 0; i < this.bindings.Count; ++i)
            {
                if (this.bindings[i].propertyName == propertyName ||
                    this.bindings[i].propertyName.StartsWith(propertyName + ".") == true)
                {
                    this.bindings[i].MarkChanged(this);
                }
            }
        }

        public void MarkAllChanged()
        {
            for (int i = 0; i < this.bindings.Count; ++i)
            {
                this.bindings[i].MarkChanged(this);
            }
        }

        /// <summary>
        /// Writes only to exact path matches; the type rule is in DataBinding.Value.
        /// </summary>
        public void SetPropertyValue(string propertyName, object newValue)
        {
            for (int i = 0; i < this.bindings.Count; ++i)
            {
                if (this.bindings[i].propertyName == propertyName)
                {
                    this.bindings[i].Value = newValue;
                }
            }
        }

        private void Update()
        {
            if (this.frequency == BindingCheckFrequency.Update)
            {
                this.Check();
            }
        }

        private void FixedUpdate()
        {
            if (this.frequency == BindingCheckFrequency.FixedUpdate)
            {
                this.Check();
            }
        }

        /// <summary>
        /// Without subscribers nothing is checked, so no value is read.
        /// </summary>
        private void Check()
        {
            if (this.callbacks.Count == 0)
            {
                return;
            }
            for (int i = 0; i < this.bindings.Count; ++i)
            {
                this.bindings[i].CheckValue(this);
            }
        }
    }
}
