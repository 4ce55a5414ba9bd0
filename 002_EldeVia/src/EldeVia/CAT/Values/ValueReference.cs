/*
 * Names a variable by referenceName and resolves it to a stored ICATValue in the global
 * ValueHolder, in the context's local scope, or in the ValueHolder on the first object of a
 * target. The isGlobal and isLocal flags take priority over the target type. Typed reads and
 * writes go through coercion helpers that convert between mismatched types: text to numbers, a
 * list to its first element, and a single item to a one-item list. Writes create missing entries
 * as CATValue of T and fire change events for globals, and Subscribe hooks callbacks into the same
 * sources.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Audio;

namespace EldeVia.CAT.Values
{

    [System.Serializable]
    public class ValueReference : IValidatable
    {
        /// <summary>
        /// Validate allows an empty name only with a None target; a write to a target object
        /// returns without effect when the name is empty.
        /// </summary>
        public string referenceName;
        public CATarget target = new CATarget(CATargetType.None);
        public bool isGlobal = false;
        public bool isLocal = false;

        public ValueReference() { }

        public ValueReference(CATargetType targetType)
        {
            target = new CATarget(targetType);
        }

        /// <summary>
        /// Returns null rather than a default when the global or local name is missing, no target
        /// object resolves, or the object has no ValueHolder.
        /// </summary>
        public ICATValue GetValue(CATContext context)
        {
            if (isGlobal || target.type == CATargetType.Global)
            {
                if (ValueHolder.Globals.ContainsKey(referenceName))
                {
                    return ValueHolder.Globals[referenceName];
                }
                else
                {
                    return null;
                }
            }

            if (isLocal || target.type == CATargetType.Local)
            {
                if (context.scope.ContainsKey(referenceName))
                {
                    return context.scope[referenceName];
                }
                else
                {
                    return null;
                }
            }

            GameObject targetObject = this.target.First(context);
            if (targetObject == null)
            {
                return null;
            }
            ValueHolder vh = targetObject.GetComponent<ValueHolder>();

            if (vh == null)
            {
                Debug.LogError("ValueReference pointed to an object without a ValueHolder!", targetObject);
                return null;
            }

            return vh[referenceName];
        }

        /// <summary>
        /// A null lookup result is coerced as if it were an empty CATValue of T.
        /// </summary>
        public T GetValue<T>(CATContext context)
        {
            ICATValue value = GetValue(context);
            return GetCoercedValue<T>(value, context);
        }

        /// <summary>
        /// Sets the value of this reference on target's ValueHolder.
        /// </summary>
        /// <typeparam name="T">The type of the value to set the reference to. This is very important to correctly setting the value.</typeparam>
        /// <param name="context">The context to pull the value from.</param>
        /// <param name="value">The value to set the value to.</param>
        public void SetValue<T>(CATContext context, T value)
        {
            if (isGlobal || target.type == CATargetType.Global)
            {
                if (!ValueHolder.Globals.ContainsKey(referenceName))
                {
                    // A new global is created with type T, so the first writer's type argument
                    // decides the stored type; this is why the type parameter matters.
                    ValueHolder.Globals[referenceName] = new CATValue<T>();
                    ValueHolder.Globals[referenceName].SetNameSpace(null, referenceName);
                }


                ICATValue localValue = ValueHolder.Globals[referenceName];
                SetCoercedValue<T>(localValue, context, value);

                // Every global write fires two events: one named after the variable carrying the
                // new value, and a "GlobalChanged" event carrying the name.
                CATEventManager.FireGlobalEvent(context.owner, referenceName, value);
                CATEventManager.FireGlobalEvent(context.owner, "GlobalChanged", referenceName);
            }
            else if (isLocal || target.type == CATargetType.Local)
            {
                if (!context.scope.ContainsKey(referenceName))
                {

                    context.scope[referenceName] = new CATValue<T>();
                    context.scope[referenceName].SetNameSpace(null, referenceName);
                }

                ICATValue localValue = context.scope[referenceName];
                SetCoercedValue<T>(localValue, context, value);
            }
            else
            {
                if (string.IsNullOrEmpty(referenceName))
                {
                    // A write to a target object needs a name; with none, nothing is created and
                    // nothing is logged.
                    return;
                }
                GameObject targetObject = this.target.First(context);
                if (targetObject != null)
                {
                    ValueHolder vh = targetObject.GetComponent<ValueHolder>();

                    if (vh == null)
                    {
                        Debug.LogError("ValueReference pointed to an object without a ValueHolder!", targetObject);
                        return;
                    }


                    if (!vh.ContainsKey(referenceName))
                    {
                        vh[referenceName] = new CATValue<T>();
                        vh[referenceName].SetNameSpace(null, referenceName);
                    }
                    SetCoercedValue<T>(vh[referenceName], context, value);

                    // The global holder can also be reached as a target object; in that case the
                    // same two events fire as for a direct global write.
                    if (ValueHolder.Globals == vh)
                    {
                        CATEventManager.FireGlobalEvent(context.owner, referenceName, value);
                        CATEventManager.FireGlobalEvent(context.owner, "GlobalChanged", referenceName);
                    }
                }
            }
        }

        public List<ValidationResult> Validate()
        {
            List<ValidationResult> results = new List<ValidationResult>();
            results.AddRange(target.Validate());
            // referenceName is required only when the target type is not None.
            if (string.IsNullOrEmpty(referenceName) && target.type != CATargetType.None)
                results.Add(ValidationResult.Error(null, "referenceName", "Reference Name must be set."));
            return results;
        }

        /// <summary>
        /// Tries conversions in order: exact type, any value to string, string parsed to int or
        /// float, the first element of a List of T, and wrapping a single value in a new list when
        /// T's first generic argument matches the stored type.
        /// </summary>
        private T GetCoercedValue<T>(ICATValue value, CATContext context)
        {
            if (value == null)
                value = new CATValue<T>();

            if (value is ICATValue<T>)
                return (value as ICATValue<T>).GetValue(context);

            if (typeof(T) == typeof(string))
            {
                object genericValue = value.GetGenericValue(context);
                return (T)(object)(genericValue == null ? string.Empty : genericValue.ToString());
            }

            if (value is ICATValue<string>)
            {

                if (typeof(T) == typeof(int))
                {
                    int temp = 0;
                    // TryParse uses the current culture and leaves zero on failure, so "42" yields
                    // 42 and "abc" yields 0.
                    int.TryParse((value as ICATValue<string>).GetValue(context), out temp);
                    return (T)(object)temp;
                }

                if (typeof(T) == typeof(float))
                {
                    float temp = 0;
                    float.TryParse((value as ICATValue<string>).GetValue(context), out temp);
                    return (T)(object)temp;
                }

            }
            else if (value is ICATValue<List<T>>)
            {
                List<T> values = (value as ICATValue<List<T>>).GetValue(context);

                // An empty list yields default(T).
                if (values.Count > 0)
                    return values[0];
                else return default(T);

            }
            else
            {
                // Example: with T as List of int and a stored int of 5, a new List of int holding
                // 5 is created and returned.
                if (typeof(T).GetGenericArguments().Length > 0)
                {
                    Type[] typeArgs = typeof(T).GetGenericArguments();

                    if (value.GetValueType() == typeArgs[0])
                    {
                        System.Collections.IList wrappedValue = (System.Collections.IList)Activator.CreateInstance(typeof(T));
                        wrappedValue.Add(value.GetGenericValue(context));
                        
                        return (T)(object)wrappedValue;
                    }
                }
            }

             // Any other mismatch, including a string value read as a type other than int or
             // float, logs a warning and returns default(T).
             Debug.LogWarning("Incorrect Variable Type! " + value + " " + typeof(T), target.First(context));
            return default(T);
        }

        /// <summary>
        /// Tries conversions in order: exact type, ToString into a string holder, a string parsed
        /// into an int or float holder, wrapping into a one-item List of T, unwrapping a list's
        /// first item into a holder of its element type (null for an empty list), and finally
        /// calling SetValue by reflection.
        /// </summary>
        private ICATValue SetCoercedValue<T>(ICATValue value, CATContext context, T val)
        {
            if (value == null)
                value = new CATValue<T>();

            if (value is ICATValue<T>)
            {
                (value as ICATValue<T>).SetValue(context, val);
                return value;
            }
            

            if (value is ICATValue<string>)
            {
                (value as ICATValue<string>).SetValue(context, val.ToString());
                return value;
            }

            if (typeof(T) == typeof(string))
            {
                if (value is ICATValue<int>)
                {
                    int temp = 0;
                    int.TryParse(val.ToString(), out temp);
                    (value as ICATValue<int>).SetValue(context, temp);
                    return value;
                }

                if (value is ICATValue<float>)
                {
                    float temp = 0;
                    float.TryParse(val.ToString(), out temp);
                    (value as ICATValue<float>).SetValue(context, temp);
                    return value;
                }
            }

            // Example: writing 7 into a List of int holder replaces its contents with a new list
            // containing only 7.
            if (value is ICATValue<List<T>>)
            {
                List<T> values = new List<T>();
                values.Add(val);

                (value as ICATValue<List<T>>).SetValue(context, values);
                return value;

            }

            
            Type[] typeArgs = typeof(T).GetGenericArguments();

            if (typeArgs.Length > 0)
            {
                if (value.GetValueType() == typeArgs[0])
                {
                    if (val is System.Collections.IList)
                    {
                        if ((val as System.Collections.IList).Count > 0)
                        {
                            object item = (val as System.Collections.IList)[0];
                            value.SetGenericValue(context, item);
                        }
                        else
                        {
                            value.SetGenericValue(context, null);
                        }

                        return value;
                    }
                }
            }

            // GetMethod throws when several public SetValue overloads exist and Invoke throws on
            // mismatched arguments; either exception is caught and turned into the warning below.
            try
            {
                MethodInfo setMethod = value.GetType().GetMethod("SetValue");
                setMethod.Invoke(value, new object[] { context, val });
                return value;
            }
            catch { }
            Debug.LogWarning("Incorrect Value Type! " + value + " " + typeof(T), context.owner);
            // All three callers in SetValue ignore the returned holder.
            return value;
        }

        /// <summary>
        /// Global names subscribe by event name, matching the events that SetValue fires. A local
        /// name only logs a warning and then reaches the target branch, because a Local type is not
        /// None.
        /// </summary>
        public EventSubscription Subscribe(CATContext context, Action<CATEvent> callback, bool once = false)
        {
            if (isGlobal || target.type == CATargetType.Global)
            {
                return CATEventManager.SubscribeGlobal(referenceName, callback, once);
            }

            if (isLocal || target.type == CATargetType.Local)
            {
                Debug.LogWarning("Attempted to subscribe to local value " + referenceName + " which is not supported.", context.owner);
            }

            if (target.type != CATargetType.None)
            {
                List<GameObject> targets = target.GetTargets(context);
                if (targets.Count > 0)
                {
                    ValueHolder vh = targets[0].GetComponent<ValueHolder>();
                    if (vh != null)
                    {
                        return vh.Subscribe(referenceName, callback, once);
                    }
                }
            }

            // Null means no subscription was made, so callers must check for it.
            return null;
        }

    }

}
