/*
 * CATValue<T> either stores a value inline or resolves a named reference to a global, an entry in
 * the context's local scope, or an entry or component member on target GameObjects. GetValue reads
 * through that reference and SetValue writes through it, with GetCoercedValue and SetCoercedValue
 * converting between strings, numbers, vectors and one-element lists when the stored entry has
 * another type. When a target has no matching ValueHolder entry, TryBindData finds a component
 * member by reflection and uses DataBindingEvents to copy its value into the value field and to
 * notify registered callbacks. Writes and MarkChanged raise change events on the global event
 * manager and on the namespace holder given to SetNameSpace. CATListValue adds sorting, ranging
 * and counting over list values, and the last three classes fix T to int, float and bool.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

using Random = UnityEngine.Random;


namespace EldeVia.CAT.Values
{
	/// <summary>
	/// Represents a reference to a variable. This can be a local, global, or owner based reference.
	/// Calling (Get/Set)value will get or the set the value based on the referenced value and type.
	/// </summary>

	[System.Serializable]

	[CATegory("Value")]
	public class CATValue<T> : CATValueBase, ICATValue<T>, IValidatable
	{
		/// <summary>
		/// Decides where the value lives; when its type is None the inline value field is used and
		/// referenceName is ignored.
		/// </summary>
		public CATarget referenceTarget;
		/// <summary>
		/// Key looked up in the globals, the local scope or a target's ValueHolder; for component
		/// binding only the text before the first '.' is matched against member names, while the
		/// full name is passed to BindData.
		/// </summary>
		public string referenceName;
		/// <summary>
		/// Inline storage when this is not a reference, and the cached copy of the bound member's
		/// value after TryBindData.
		/// </summary>
		public T value;
		[System.NonSerialized]
		protected ValueHolder nspace;
		protected string nspaceName;

		

		public override string ToString()
		{
			// Prints only the inline field, so for a reference this shows the cached or default
			// value rather than the referenced one.
			return value.ToString();
		}

		public CATValue()
		{
			// Every constructor allocates referenceTarget, so IsReference, GetValue and SetValue
			// can read its type without a null check.
			referenceTarget = new CATarget();
			referenceTarget.type = CATargetType.None;
		}

		public CATValue( T val )
		{
			referenceTarget = new CATarget();
			referenceTarget.type = CATargetType.None;
			value = val;
		}

		/// <summary>
		/// Makes a reference of the given kind whose referenceName is filled in later; value stays
		/// default(T).
		/// </summary>
		public CATValue( CATargetType targetType )
		{
			referenceTarget = new CATarget();
			referenceTarget.type = targetType;
		}


		/// <summary>
		/// Passed to every DataBindingEvents.BindData call to set how often the bound member is
		/// checked for changes.
		/// </summary>
		public BindingCheckFrequency bindingCheckFrequency = BindingCheckFrequency.TwicePerSecond;

		public bool IsReference
		{
			get {
				// True for Global and Local as well as for object targets.
				return ( referenceTarget.type != CATargetType.None );
			}
		}

		~CATValue()
		{
			// Finalizer cleanup; it runs whenever the garbage collector gets to this object, not
			// at a known point in the frame.
			if( bindingSubscription != null )
			{
				bindingSubscription.Unsubscribe();
			}
		}

		public void SetNameSpace( ValueHolder ns, string name )
		{
			nspace = ns;
			nspaceName = name;
		}

		/// <summary>
		/// Gets the Generic value.
		/// </summary>
		/// <returns>The Generic value.</returns>
		/// <param name="context">Context.</param>
		public object GetGenericValue( CATContext context )
		{
			return GetValue( context );
		}

		/// <summary>
		/// Gets the type of the value.
		/// </summary>
		/// <returns>The value type.</returns>
		public Type GetValueType()
		{
			return typeof(T);
		}

		/// <summary>
		/// Sets the Generic value.
		/// </summary>
		/// <param name="context">Context.</param>
		/// <param name="val">Value.</param>
		public void SetGenericValue( CATContext context, object val )
		{
			// The unboxing cast throws if val is not a T, or if val is null while T is a value
			// type.
			SetValue( context, (T) val );
		}

	/// <summary>
	/// Unsubscribes a callback that was provided as part of the TryBindData() method.
	/// </summary>
	/// <param name="callback">The callback that was provided to TryBindData and to be removed</param>
		public void RemoveBindingCallback( Action<CATEvent> callback )
		{
			// Only removing the last callback tears down the shared subscription and forgets
			// dataBinding, so the next TryBindData starts a fresh bind.
			if( bindingCallbacks != null )
			{
				bindingCallbacks.Remove( callback );
				if( bindingCallbacks.Count == 0 && bindingSubscription != null)
				{
					bindingSubscription.Unsubscribe();
					bindingSubscription = null;
					dataBinding = null;
				}
			}
		}

		
		public void RemoveBinding()
		{
			// Unlike RemoveBindingCallback this drops every callback at once; the running binding
			// handler also sees dataBinding as null and unsubscribes itself.
			dataBinding = null;

			if( bindingSubscription != null )
			{
				bindingSubscription.Unsubscribe();
			}

			bindingSubscription = null;
			bindingCallbacks = null;
		}



		/*
			Based on the reference target type the reference name will be used to determine the source ICATValue to get/set.
		 */


		public ICATValue GetReferencedValue( CATContext context )
		{
			// Returns the stored ICATValue itself without conversion; null for None, for a missing
			// key, or when the first target has no holder or key. CATListValue uses this to hand
			// list work to the source entry.
			if( referenceTarget.type == CATargetType.Global )
			{
				if (ValueHolder.Globals.ContainsKey(referenceName))
				{
					return ValueHolder.Globals[referenceName];
				}
			}
			else if( referenceTarget.type == CATargetType.Local )
			{
				if( context.scope.ContainsKey( referenceName ) )
				{
					return context.scope[referenceName];
				}
			}
			else if( referenceTarget.type != CATargetType.None) 
			{
				// Only the first target is consulted even when several match.
				List<GameObject> targets = referenceTarget.GetTargets(context);
				if (targets.Count > 0)
				{
					//If we are a single value we can take the value of the first object
					ValueHolder holder = targets[0].GetComponent<ValueHolder>();
					if (holder != null)
					{
						if( holder.ContainsKey(referenceName) )
						{
							return holder[referenceName];
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Conversion checks run in this order and the first that applies wins; for example T=int
		/// reading a string entry "42" yields 42, while "abc" yields 0 because TryParse leaves 0 on
		/// failure.
		/// </summary>
		T GetCoercedValue( ICATValue value, CATContext context )
		{
			if( value == null )
			{
				// A missing entry is swapped for an empty inline CATValue<T>, so the result is
				// default(T).
				value = new CATValue<T>();
			}

			if( value is ICATValue<T> )
			{
				return (value as ICATValue<T>).GetValue(context);
			}

			if( value is CATValue<object> )
			{
				// The boxed object is cast straight to T; this throws if the stored object is not
				// a T.
				return (T) value.GetGenericValue( context );
			}

			if( typeof(T) == typeof(string) )
			{
				object genericValue = value.GetGenericValue( context );
				// Any source type turns into text; a null source value becomes an empty string.
				return (T) (object) ( genericValue == null ? string.Empty : genericValue.ToString() );
			}

			if( value is ICATValue<string> )
			{
				// Only int and float are parsed from strings; any other T falls through to the
				// later checks, which never match a string source, and ends at the warning.
				if( typeof(T) == typeof(int) )
				{
					int inputValue = 0;
					int.TryParse ((value as ICATValue<string>).GetValue (context), out inputValue);
					return (T) (object) inputValue;
				}

				if( typeof(T) == typeof(float) )
				{
					float inputValue = 0;
					float.TryParse ((value as ICATValue<string>).GetValue (context), out inputValue);
					return (T) (object) inputValue;
				}
			}

			else if( value is ICATValue<List<T>> )
			{
				List<T> list = (value as ICATValue<List<T>>).GetValue (context);
				// Reads the first element of the source list; an empty list gives default(T).
				if (list.Count > 0)
				{
					return list[0];
				}
				return default(T);
			}

			else if( typeof(T).GetGenericArguments().Length > 0)
			{
				// Wraps a single value into a list, e.g. T=List<int> reading an int entry of 5
				// gives a new list holding only 5; T must be an IList type with a parameterless
				// constructor.
				Type[] genericArguments = typeof(T).GetGenericArguments ();
				if( value.GetValueType () == genericArguments [0] )
				{
					System.Collections.IList list = (System.Collections.IList)Activator.CreateInstance (typeof(T));
					list.Add (value.GetGenericValue (context));
					return (T)(object)list;
				}
			}

			// Numeric conversions go through Convert, which rounds to the nearest even number when
			// narrowing to int: 2.5 becomes 2 and 3.5 becomes 4.
			if( value is ICATValue<int> || value is ICATValue<double> || value is ICATValue<decimal> )
			{
				if( typeof(T) == typeof(float) )
				{
					return (T) (object) Convert.ToSingle( value.GetGenericValue(context) );
				}
			} 

			if( value is ICATValue<float> || value is ICATValue<double> || value is ICATValue<decimal> )
			{
				if( typeof(T) == typeof(int) )
				{
					return (T) (object) Convert.ToInt32( value.GetGenericValue(context) );
				}
			} 

			if( value is ICATValue<int> || value is ICATValue<float> || value is ICATValue<decimal> )
			{
				if( typeof(T) == typeof(double) )
				{
					return (T) (object) Convert.ToDouble( value.GetGenericValue(context) );
				}
			}

			if( value is ICATValue<int> || value is ICATValue<float> || value is ICATValue<double> )
			{
				if( typeof(T) == typeof(decimal) )
				{
					return (T) (object) Convert.ToDecimal( value.GetGenericValue(context) );
				}
			}

			// Vector3 to Vector2 drops z; Vector2 to Vector3 sets z to 0.
			if( value is ICATValue<Vector3> || value is ICATValue<Vector2> )
			{
				if( typeof(T) == typeof(Vector3) )
				{
					object vector = value.GetGenericValue (context);
					return (T) (object)( vector is Vector2 ? (Vector3)(Vector2) vector : (Vector3) vector );
				}
				if( typeof(T) == typeof(Vector2) )
				{
					object vector = value.GetGenericValue (context);
					return (T) (object)( vector is Vector3 ? (Vector2)(Vector3) vector : (Vector2) vector );
				}
			}

			// The warning is attached to the first target object so it can be selected from the
			// console.
			Debug.LogWarning( "Incorrect Variable Type! "+value+" "+typeof(T), referenceTarget.First( context ) );
			return default(T);
		}

		/// <summary>
		/// Object-level counterpart of GetCoercedValue; it returns null whenever no rule applies.
		/// Lists reduce to their first element recursively, so a list holding "7" converted to int
		/// gives 7.
		/// </summary>
		object CoerceValue( object input, Type oType )
		{
			// Needs a non-null input, since GetType is called on it.
			Type iType = input.GetType ();
			if( iType == oType )
			{
				return input;
			}

			if (oType == typeof(string))
			{
				return input.ToString();
			}

			if( iType == typeof(string ) )
			{
				if( oType == typeof(int) )
				{
					int output = 0;
					int.TryParse (input.ToString(), out output);
					return output;
				}

				if( oType == typeof(float) )
				{
					float output = 0;
					float.TryParse (input.ToString (), out output);
					return output;
				}

				// A string converts only to string, int or float; every other target type gives
				// null.
				return null;
			}

			if( input is IList )
			{
				IList list = input as IList;
				if( list.Count > 0 )
				{
					return  CoerceValue (list [0], oType);
				}

				return null;
			}


			if( iType == typeof(Vector3) && oType == typeof(Vector2) )
			{
				return (Vector2)(Vector3) input;
			}

			if( iType == typeof(Vector2) && oType == typeof(Vector3) )
			{
				return (Vector3)(Vector2) input ;
			}

			// Wraps a single element into a new list when the target type's first generic argument
			// matches the input type.
			if( oType.GetGenericArguments ().Length > 0 )
			{
				Type[] genericArguments = oType.GetGenericArguments ();
				if (iType == genericArguments [0])
				{
					IList list = (IList)Activator.CreateInstance (oType);
					list.Add (input);
					return list;
				}
			}

			return null;
		}


		public virtual void SetValue( CATContext context, T val )
		{
			// Global writes create a missing entry first, store the converted value, then fire an
			// event named after the reference with the new value and a "GlobalChanged" event
			// carrying the name.
			if( referenceTarget.type == CATargetType.Global )
			{
				if (ValueHolder.Globals.ContainsKey(referenceName) == false)
				{
					ValueHolder.Globals[referenceName] = new CATValue<T>();
					// The auto-created entry gets a null namespace, so writing into it raises no
					// namespace events of its own.
					ValueHolder.Globals[referenceName].SetNameSpace(null, referenceName);
				}

				ICATValue value = ValueHolder.Globals[referenceName];
				// Reassigning keeps the entry in place; SetCoercedValue returns the same instance
				// it was given.
				ValueHolder.Globals[referenceName] = SetCoercedValue(value, context, val);
				CATEventManager.FireGlobalEvent(context.owner, referenceName, val);
				CATEventManager.FireGlobalEvent(context.owner, "GlobalChanged", referenceName);

			}
			else if( referenceTarget.type == CATargetType.Local )
			{
				// Local writes also create a missing entry but fire no global events.
				if( context.scope.ContainsKey( referenceName ) == false )
				{
					context.scope[referenceName] = new CATValue<T>();
					context.scope[referenceName].SetNameSpace(null, referenceName);
				}
				ICATValue value = context.scope[referenceName];
				context.scope[referenceName] = SetCoercedValue(value, context, val);
			}
			else if(referenceTarget.type == CATargetType.None) 
			{
				this.value = val;
			}
			else
			{
				// Each target gets the data-binding write first and then its ValueHolder write, so
				// a target with both is updated in both places.
				referenceTarget.WithTargets( context, obj =>
				{
					// Before the first bind, TryBindData with no callback reads the member into
					// this.value and keeps no binding, so the value passed in is pushed through the
					// target's DataBindingEvents directly.
					if( dataBinding == null )
					{
						TryBindData( context, null );
						// The binding component is looked up on the first target, whichever target
						// obj currently is.
						DataBindingEvents binding = referenceTarget.First( context ).GetComponent<DataBindingEvents>();
						if( didBindData && binding != null )
						{
							value = val;
							binding.SetPropertyValue( referenceName, val );
						}
					}
					else
					{
						value = val;
						dataBinding.SetPropertyValue( referenceName, val );
					}

					ValueHolder holder = obj.GetComponent<ValueHolder>();
					if (holder != null)
					{
						holder[referenceName] = SetCoercedValue(holder[referenceName], context, val);
						// A target holder that is the global holder raises the same two global
						// events as a Global reference.
						if( ValueHolder.Globals == holder )
						{
							CATEventManager.FireGlobalEvent(context.owner, referenceName, val);
							CATEventManager.FireGlobalEvent(context.owner, "GlobalChanged", referenceName);
						}
					}
				});
			}

			// Namespace events fire after the write for every reference kind, including inline
			// values.
			if (nspace != null)
			{
				nspace.FireEvent(nspaceName, val);
				nspace.FireEvent("ValueChanged", nspaceName);
			}
		}

		
		
		/// <summary>
		/// Writes val into an existing entry while keeping the entry's own type, and returns that
		/// entry; e.g. T=string "12" into an int entry stores 12, and "x" stores 0.
		/// </summary>
		ICATValue SetCoercedValue( ICATValue value, CATContext context, T val )
		{
			if( value == null )
			{
				value = new CATValue<T>();
			}

			if (value is ICATValue<T>)
			{
				ICATValue<T> cvalue = value as ICATValue<T>;
				cvalue.SetValue( context, val );
				return value;
			}

			// Any T is stored as text when the entry holds strings.
			if( value is ICATValue<string> )
			{
				(value as ICATValue<string>).SetValue( context, val.ToString() );
				return value;
			}

			if( typeof(T) == typeof(string) )
			{
				if( value is ICATValue<int> )
				{
					int iVal = 0;
					int.TryParse( val.ToString(), out iVal );
					(value as ICATValue<int>).SetValue( context, iVal );
					return value;
				}

				if( value is ICATValue<float> )
				{
					float fVal = 0;
					float.TryParse( val.ToString(), out fVal );
					(value as ICATValue<float>).SetValue( context, fVal );
					return value;
				}
			}

			// Replaces the entry's whole list with a new list holding only val.
			if( value is ICATValue<List<T>> )
			{
				List<T> list = new List<T> ();
				list.Add (val);
				(value as ICATValue<List<T>>).SetValue (context, list);
				return value;
			}

			if( value is ICATValue<Vector3> )
			{
				if( val is Vector3 || val is Vector2)
				{
					(value as ICATValue<Vector3>).SetValue( context, val is Vector2 ? (Vector3)(Vector2)(object) val : (Vector3)(object) val );
					return value;
				}
			}

			if( value is ICATValue<Vector2> )
			{
				if( val is Vector3 || val is Vector2)
				{
					(value as ICATValue<Vector2>).SetValue( context, val is Vector3 ? (Vector2)(Vector3)(object) val : (Vector2)(object) val );
					return value;
				}
			}

			// When T is a list and the entry holds its element type, the first item is written; an
			// empty list falls through to the warning and leaves the entry unchanged.
			Type[] genericArguments = typeof(T).GetGenericArguments ();
			if (genericArguments.Length > 0 && value.GetValueType () == genericArguments [0])
			{
				if( val is IList )
				{
					if( (val as IList).Count > 0 )
					{
						object obj = (val as IList) [0];
						value.SetGenericValue (context, obj );
						return value;
					}
				}

			}

			// No rule matched: the entry is returned untouched and only a warning is logged.
			Debug.LogWarning( "Incorrect Value Type! "+value+" "+typeof(T), context.owner);

			return value;
		}

		public virtual T GetValue( CATContext context )
		{
			// A missing global key returns the inline value without creating an entry, unlike
			// SetValue, which creates one.
			if( referenceTarget.type == CATargetType.Global )
			{
				if (ValueHolder.Globals.ContainsKey (referenceName)) {
					ICATValue value = ValueHolder.Globals [referenceName];
					return GetCoercedValue (value, context);
				}
			
				// For a value-type T this comparison is always false, so InitializeValue only runs
				// for reference types.
				if (this.value == null) {
					InitializeValue ();
				}
				return this.value;
			}
			else if( referenceTarget.type == CATargetType.Local )
			{
				if( context.scope.ContainsKey( referenceName ) )
				{
					ICATValue value = context.scope[referenceName];
					return GetCoercedValue(value, context);
				}
				if (value == null)
				{
					InitializeValue();
				}
				return value;
			}
			else if( referenceTarget.type == CATargetType.None)
			{
				if (value == null)
				{
					InitializeValue();
				}
				return this.value;
			}
			else
			{
				// Object targets are tried in order: a ValueHolder entry on the first target, then
				// a component member binding, then the holder's indexer, then the inline value.
				List<GameObject> targets = referenceTarget.GetTargets(context);
				if (targets.Count > 0)
				{
					//If we are a single value we can take the value of the first object
					ValueHolder holder = targets[0].GetComponent<ValueHolder>();
					if (holder != null)
					{
						if (holder.ContainsKey(referenceName))
						{
							return GetCoercedValue(holder[referenceName], context);
						}
					}

					// With a null callback TryBindData reads the member into value once and clears
					// the binding; didBindData stays true after any successful bind.
					TryBindData( context, null );
					if( didBindData )
					{
						return this.value;
						
					}

					if( holder != null )
					{
						// Uses whatever the holder's indexer returns for a key it does not
						// contain; a null there gives default(T) through GetCoercedValue.
						return GetCoercedValue(holder[referenceName], context);
					}
				} 
			}
			
			// Reached when no target exists or nothing on the first target matched.
			if( value == null )
			{
				InitializeValue();
			}
			return value;
		}

		/// <summary>
		/// Non-null only while a callback subscription is live; binds made without a callback clear
		/// it again.
		/// </summary>
		[System.NonSerialized]
		protected DataBindingEvents dataBinding;
		/// <summary>
		/// The single DataBindingEvents subscription for this value; its handler fans out to every
		/// entry in bindingCallbacks.
		/// </summary>
		protected EventSubscription bindingSubscription;
		protected List<Action<CATEvent>> bindingCallbacks;

		/// <summary>
		/// Set when the bound member returns a list data source; CATListValue then reads counts and
		/// ranges from it instead of the list.
		/// </summary>
		protected ICATListDatasource dataSource;
		

		/// <summary>
		/// Convenience function that will easily bind propeties between one or more target GameObjects.  Typically this is done within Awake() in a component that uses CATValue, and remains bound until removed.
		/// </summary>
		/// <param name="context">The context of calling object. Generally this is the owning object, since the value being used is usually a member of another serializable class.</param>
		/// <param name="callback">The optional callback to fire when bound objects have been updated. If callback is null, bound values are not checked after initial assignment.</param>
		protected virtual EventSubscription TryBindData( CATContext context, System.Action<CATEvent> callback )
		{
     
			// The first target must exist, since its components are read below.
			GameObject first = referenceTarget.First (context);

			if (bindingCallbacks == null)
			{
				bindingCallbacks = new List<Action<CATEvent>> ();
			}

			if (callback != null)
			{
				// Duplicate callbacks are ignored, so each one fires once per change.
				if( bindingCallbacks.Contains(callback) == false)
					bindingCallbacks.Add (callback);
			}

			// Already bound to the same object: the callback is registered above and only a new
			// wrapper is returned, without a second subscription.
			if( dataBinding != null && dataBinding.gameObject == first )
			{
				return new BindingEventSubscription<T>( callback, false, referenceName, this);
			}
			
			// For example "stats.health" looks for a member named "stats" and passes
			// "stats.health" to BindData.
			string storedName = referenceName.Split('.')[0];

			Component[] components = first.GetComponents<Component> ();
			foreach( Component c in components )
			{
				if (c == null)
					continue;

				Type type = c.GetType ();

				// GetMember matches fields, properties and methods of that name; every match
				// rebinds, so a later match replaces an earlier binding.
				foreach (var member in type.GetMember (storedName)) {

					this.dataBinding = first.GetOrAddComponent<DataBindingEvents> ();

					Component currentComponent = c;

					object objVal = dataBinding.BindData (currentComponent, referenceName, bindingCheckFrequency);
					// A null member value is skipped and the next candidate is tried.
					if (objVal == null)
						continue;
					
					if( objVal is ICATListDatasource )
					{
						dataSource = (ICATListDatasource) objVal;
						// A data-source member is kept for list queries; nothing is assigned to
						// value and no subscription is returned.
						return null;
					}

					//Check for mismatched types. There is a lot of places for this to go wrong, so there are a lot of checks
					if ( typeof(T) != objVal.GetType() )
					{
						if (typeof(T) == typeof(string))
						{
							objVal = objVal.ToString ();
						} else if( typeof(T) == typeof(float) )
						{
							if( objVal is string )
							{
								float fVal;
								float.TryParse( objVal as string, out fVal );
								objVal = fVal;
							} else {
								objVal = Convert.ToSingle( objVal );
							}
						} else if( typeof(T) == typeof(int) )
						{
							if( objVal is string )
							{
								int fVal;
								int.TryParse( objVal as string, out fVal );
								objVal = fVal;
							} else {
								objVal = Convert.ToInt32( objVal );
							}
						} else if( typeof(T) == typeof(double) )
						{
							if( objVal is string )
							{
								double fVal;
								double.TryParse( objVal as string, out fVal );
								objVal = fVal;
							} else {
								objVal = Convert.ToDouble( objVal );
							}
						} else if( typeof(T) == typeof(decimal) )
						{
							if( objVal is string )
							{
								decimal fVal;
								decimal.TryParse( objVal as string, out fVal );
								objVal = fVal;
							} else {
								objVal = Convert.ToDecimal (objVal);
							}
						} else if ( typeof(T) != typeof(object) && typeof(T).IsAssignableFrom( objVal.GetType() )  == false )
						{
							// Only logs; the cast below still runs on the unconverted value.
							Debug.LogWarning("Can't convert "+referenceName+" to "+typeof(T)+" from "+objVal.GetType(), context.owner);
						}

					} 

				
					value = (T)objVal;
					didBindData = true;
					// A null callback means a one-shot read: the binding and callback list are
					// dropped and no subscription is kept.
					if( callback == null ) {
						this.dataBinding = null;
						this.bindingCallbacks = null;
						return null;
					}

					// Any earlier subscription is dropped so only one handler stays live.
					if( bindingSubscription != null)
					{
						bindingSubscription.Unsubscribe();
					}

					// On each change event the handler reads the member again and applies the same
					// conversions as the first read.
					bindingSubscription = dataBinding.Subscribe (referenceName, (evt) => {

						// RemoveBinding or RemoveBindingCallback cleared dataBinding, so the
						// handler removes itself and ignores the event.
						if( this.dataBinding == null )
						{
							if( bindingSubscription != null)
							{
								bindingSubscription.Unsubscribe();
							}
							bindingSubscription = null;
							return;
						}

						object newObjVal = dataBinding.BindData (currentComponent, referenceName, bindingCheckFrequency);

						//Check for mismatched types. There is a lot of places for this to go wrong, so there are a lot of checks
						if ( newObjVal != null && typeof(T) != newObjVal.GetType() )
						{
							if (typeof(T) == typeof(string))
							{
								newObjVal = newObjVal.ToString ();
							} else if( typeof(T) == typeof(float) )
							{
								if( newObjVal is string )
								{
									float fVal;
									float.TryParse( newObjVal as string, out fVal );
									newObjVal = fVal;
								} else {
									newObjVal = Convert.ToSingle( newObjVal );
								}
							} else if( typeof(T) == typeof(int) )
							{
								if( newObjVal is string )
								{
									int fVal;
									int.TryParse( newObjVal as string, out fVal );
									newObjVal = fVal;
								} else {
									newObjVal = Convert.ToInt32( newObjVal );
								}
							} else if( typeof(T) == typeof(double) )
							{
								if( newObjVal is string )
								{
									double fVal;
									double.TryParse( newObjVal as string, out fVal );
									newObjVal = fVal;
								} else {
									newObjVal = Convert.ToDouble( newObjVal );
								}
							} else if( typeof(T) == typeof(decimal) )
							{
								if( newObjVal is string )
								{
									decimal fVal;
									decimal.TryParse( newObjVal as string, out fVal );
									newObjVal = fVal;
								} else {
									newObjVal = Convert.ToDecimal (newObjVal);
								}
							} else if ( typeof(T) != typeof(object) && typeof(T).IsAssignableFrom( newObjVal.GetType() )  == false )
							{
								Debug.LogWarning("Can't convert "+referenceName+"  from "+typeof(T)+" to "+objVal.GetType(), context.owner);
							}

						} 

						T newVal = (T) newObjVal;

						// An equal non-enumerable value is ignored, while enumerable values such
						// as lists and strings still notify, so a list that equals the cached one
						// by reference is reported again.
						if ( newVal != null && newVal.Equals (value) )
						{
							if (newVal is IEnumerable == false) {
								return;
							}
						} 
						
						if (newVal == null && value == null)
						{
							return;
						}
						
						value = newVal;

						// MarkChanged raises the change events first, then every registered
						// callback receives the binding event.
						MarkChanged( context );
						for( int i = 0; i < bindingCallbacks.Count; i++ )
						{
							if( bindingCallbacks[i] != null )
								bindingCallbacks[i].Invoke (evt);
						}

					}, false);
				}
			}

			// The live subscription may come from an earlier bind, in which case the callback has
			// still joined the shared callback list.
			if( bindingSubscription != null )
			{
				return new BindingEventSubscription<T>( callback, false, referenceName, this);
			}
			else {
				return null;
			}
		}

		/// <summary>
		/// Set true here and read by GetValue and SetValue; nothing in this class resets it.
		/// </summary>
		protected bool didBindData = false;

		/// <summary>
		/// Runs only when value is null; subclasses can override it to supply a non-default
		/// starting value.
		/// </summary>
		protected virtual void InitializeValue()
		{
			value = default( T );
		}

		public EventSubscription Subscribe( CATContext context, System.Action<CATEvent> callback, bool once = false )
		{
			// Subscription order: namespace holder, global events, local (unsupported, returns
			// null), a target holder entry, a component binding, the holder without the key, and
			// finally a delayed retry.
			if( nspace != null )
			{
				return nspace.Subscribe(nspaceName, callback, once);
			}


			if( referenceTarget.type == CATargetType.Global )
			{
				return CATEventManager.SubscribeGlobal (referenceName, callback, once);
			}
			else if( referenceTarget.type == CATargetType.Local )
			{
				Debug.LogWarning ("Attempted to subscribe to local value " + referenceName + " which is not supported.", context.owner);
			} else if( referenceTarget.type != CATargetType.None )
			{
				List<GameObject> targets = referenceTarget.GetTargets(context);
				if (targets.Count > 0)
				{
					//If we are a single value we can take the value of the first object
					ValueHolder holder = targets[0].GetComponent<ValueHolder>();
					if (holder != null)
					{
						if( holder.ContainsKey(referenceName) )
						{
							return holder.Subscribe(referenceName, callback, once);
						}
					}

					EventSubscription sub = TryBindData( context, callback);
					if( sub != null )
						return sub;

					if( holder != null )
					{
						return holder.Subscribe (referenceName, callback, once);
					}
				} else if (IsReference && context.owner != null) {
					DelayedEventSubscription sub = new DelayedEventSubscription ();
					context.owner.GetComponent<MonoBehaviour> ().StartCoroutine (DelayedSubscribe (context, sub, callback, once));
					return sub;
				}
			}
			return null;
		}

		// This coroutine exists because target objects may be referenced that don't exist in
		// the scene heirarcy at the time CATValues are setup & try to subscribe to changes.
		// If the owner is still around after a frame or two, we will probably find the target & can then subscribe.
		private IEnumerator DelayedSubscribe( CATContext context, DelayedEventSubscription sub, System.Action<CATEvent> callback, bool once)
		{
			// Retries for at most 100 frames and stops early once the owner is destroyed.
			int count = 100;
			while( context.owner != null && count > 0 )
			{
				--count;
				yield return new WaitForEndOfFrame();
				List<GameObject> targetObjects = referenceTarget.GetTargets(context);
				if (targetObjects.Count > 0)
				{
					ValueHolder holder = targetObjects[0].GetComponent<ValueHolder>();
					if (holder != null)
					{
						// Any holder on the target is used here, even without the key, unlike
						// Subscribe, which first checks for the key.
						sub.subscription = holder.Subscribe(referenceName, callback, once);
						yield break;
					}

					EventSubscription bindSub = TryBindData( context, callback);
					if( bindSub != null )
					{
						sub.subscription = bindSub;
						yield break;
					}
				}
			}
			
			// Reached after 100 failed frames or when the owner is gone.
			Debug.LogWarning("Unable to subscribe "+referenceName, context.owner);

		}

		/// <summary>
		/// Raises change events without changing the value. For globals it returns early, so
		/// namespace events are not fired for them.
		/// </summary>
		public void MarkChanged( CATContext context )
		{
			//Get the value, that way any previously unitialized dynamic properties get initialized
			T val = GetValue (context);

			if( referenceTarget.type == CATargetType.Global )
			{
				CATEventManager.FireGlobalEvent(context.owner, referenceName, val);
				CATEventManager.FireGlobalEvent(context.owner, "GlobalChanged", referenceName);
				return;
			}
			else
			{
				referenceTarget.WithTargets( context, obj =>
				{
					ValueHolder holder = obj.GetComponent<ValueHolder>();
					// Delegates to the holder's own entry, so that entry raises its own events.
					if (holder != null && holder[referenceName] != null)
					{
						holder[referenceName].MarkChanged(context);
						if( ValueHolder.Globals == holder )
						{
							CATEventManager.FireGlobalEvent(context.owner, referenceName, val);
							CATEventManager.FireGlobalEvent(context.owner, "GlobalChanged", referenceName);
						}
					}
				});
			}

			if (nspace != null)
			{
				nspace.FireEvent(nspaceName, val);
				nspace.FireEvent("ValueChanged", nspaceName);
			}
		}

		/// <summary>
		/// Adds an error when a reference has no name, and flags any name set on the target itself;
		/// that is only a warning for GameObject types and an error for all others.
		/// </summary>
		public List<ValidationResult> Validate()
		{
			List<ValidationResult> results = referenceTarget.Validate();
			if (referenceTarget.type != CATargetType.None)
			{
				if (string.IsNullOrEmpty(referenceName))
				{
					results.Add(ValidationResult.Error(null, string.Empty, "Reference Name not set!"));
				}
			}

			if( string.IsNullOrEmpty( referenceTarget.referenceName ) == false )
			{
				if (typeof(T) == typeof(UnityEngine.GameObject) || typeof(T) == typeof(List<UnityEngine.GameObject>))
				{
					results.Add(ValidationResult.Warning(null, string.Empty, "Target has reference name set to " + referenceTarget.referenceName + ", which is most likely not what you want."));
				} else {
					results.Add(ValidationResult.Error(null, string.Empty, "Target has reference name set to " + referenceTarget.referenceName + ", which will not function correctly in this context."));
				}
			}

			return results;
		}
	}

	/// <summary>
	/// Orders objects by a public field or property named sortField, found by reflection; the
	/// values must be comparable by Comparer.Default.
	/// </summary>
	public class FieldComparer<T> : IComparer<T>
	{
		string sortField;

		public FieldComparer( string sortField_ )
		{
			this.sortField = sortField_;
		}

		public int Compare( T x, T y )
		{
			if (x.GetType () != y.GetType ()) {
				// Objects of different runtime types are ordered by type name, so each type forms
				// its own group.
				return x.GetType ().ToString ().CompareTo (y.GetType ().ToString ());
			}

			System.Reflection.FieldInfo field = x.GetType ().GetField ( this.sortField );
			if (field != null) {
				return Comparer.Default.Compare (field.GetValue (x), field.GetValue (y));
			}
			System.Reflection.PropertyInfo property = x.GetType ().GetProperty ( this.sortField );
			if (property != null) {
				return Comparer.Default.Compare (property.GetValue (x, null), property.GetValue (y, null));
			}
			// Neither a field nor a property was found, so the pair counts as equal.
			return 0;
		}
	}

	//Specialized implementation of value to handle lists.
	[System.Serializable]
	[CATegory("Value")]
	public class CATListValue<T> : CATValue< List<T> >, ICATListValue<T>
	{
		public CATListValue() : base() {}
		public CATListValue(List<T> val) : base(val) {}
		public CATListValue( CATargetType targetType ) : base( targetType )
		{

		}

		/// <summary>
		/// Gives callers an empty list of the right element type without knowing T.
		/// </summary>
		public IList CreateNewList()
		{
			return new List<T> ();	
		}

		public object GenericSort( CATContext context, SortDirection sortDirection, string fieldName = "" )
		{
			return this.Sort (context, sortDirection, fieldName);
		}

		/*
			Sorts the contents of a collection, provided that the referenced collection is a Unity List.
			Can be invoked by adding a .Sort token after a collection token.
			i.e. ball.Value["value"].Sort
		*/
		public List<T> Sort( CATContext context, SortDirection sortDirection, string fieldName = "" )
		{
			// A referenced list value does the sorting itself, so the source entry's logic
			// applies.
			ICATValue referencedValue = GetReferencedValue (context);
			if (referencedValue is ICATListValue<T>) {
				return (referencedValue as ICATListValue<T>).Sort (context, sortDirection, fieldName);
			}

			// Sorts a copy; the stored list is left unchanged.
			List<T> toSort = new List<T>( GetValue (context) );
			if ( string.IsNullOrEmpty(fieldName)) {
				// Without a field name the elements themselves must be comparable.
				toSort.Sort();
			} else {
				toSort.Sort (new FieldComparer<T> ( fieldName ));
			}

			// Reverses after the ascending sort, so equal elements also come out in reverse order.
			if( sortDirection == SortDirection.descending ) {
				toSort.Reverse ();
			}

			return toSort;
		}

		/// <summary>
		/// Returns count items starting at index, e.g. index 2 and count 3 give items 2, 3 and 4;
		/// List.GetRange throws if the span passes the end.
		/// </summary>
		public List<T> GetRange( CATContext context, int index, int count )
		{
			ICATValue referencedValue = GetReferencedValue (context);
			if (referencedValue is ICATListValue<T>) {
				return (referencedValue as ICATListValue<T>).GetRange (context, index, count);
			}

			// GetValue runs before the data-source check because it may call TryBindData, which is
			// what sets dataSource.
			List<T> list = GetValue( context );

			if( dataSource != null )
			{
				ICATListDatasource<T> tSource = dataSource as ICATListDatasource<T>;
				if( tSource != null )
				{
					return tSource.GetRange( context, index, count ); 
				}
			}

			if( list == null )
			{
				return CreateNewList() as List<T>;
			}
			return list.GetRange (index, count);
		}

		/// <summary>
		/// With a data source the range comes back unsorted. Otherwise each element is cast to
		/// GameObject and set as the context owner, and sortField is evaluated there as the sort
		/// key; elements that are not GameObjects get a null owner.
		/// </summary>
		public List<T> GetSortedRange( CATContext context, int index, int count, SortDirection sortDirection, UntypedValue sortField )
		{
			ICATValue referencedValue = GetReferencedValue (context);
			if (referencedValue is ICATListValue<T>) {
				return (referencedValue as ICATListValue<T>).GetSortedRange(context, index, count, sortDirection, sortField);
			}

			List<T> list = GetValue( context );
			if( dataSource != null )
			{
				ICATListDatasource<T> tSource = dataSource as ICATListDatasource<T>;
				if( tSource != null )
				{
					return tSource.GetRange( context, index, count ); 
				}
			}

			if( list == null )
			{
				return CreateNewList() as List<T>;
			}

			// One context is reused for every key evaluation, and its owner is overwritten before
			// each one.
			CATContext newContext = new CATContext ();

			if (sortDirection == SortDirection.descending) {
				list = list.OrderByDescending ((c) => { newContext.owner = c as GameObject; return sortField.GetValue (newContext); }).ToList ();
			}else {
				list = list.OrderBy ((c) => { newContext.owner = c as GameObject; return sortField.GetValue (newContext); }).ToList ();
			}
			return list.GetRange (index, count);
		}

		/// <summary>
		/// Gives the data source's count when one is bound, 0 for a null list, and otherwise the
		/// list's own count.
		/// </summary>
		public int Count( CATContext context )
		{
			ICATValue referencedValue = GetReferencedValue (context);
			if (referencedValue is ICATListValue<T>) {
				return (referencedValue as ICATListValue<T>).Count (context);
			}

			List<T> list = GetValue( context );

			if( dataSource != null )
			{
				return dataSource.Count( context );
			}
			
			if( list == null )
			{
				return 0;
			}
			return list.Count;
		}
	}

	/// <summary>
	/// Subclass with T fixed to int, so fields can be declared without naming a generic type.
	/// </summary>
	[System.Serializable]
	public class IntegerValue : CATValue<int>
	{
		public IntegerValue() : base() {}
		public IntegerValue(int val) : base(val) {}
		public IntegerValue( CATargetType targetType ) : base( targetType ) {}
	}



	[System.Serializable]
	public class FloatValue : CATValue<float>
	{
		public FloatValue() : base() {}
		public FloatValue(float val) : base(val) {}
		public FloatValue(CATargetType targetType) : base(targetType) {}
	}

	[System.Serializable]
	public class BoolValue : CATValue<bool>
	{
		public BoolValue() : base() {}
		public BoolValue(bool val) : base(val) {}
		public BoolValue(CATargetType targetType ) : base( targetType ) {}
	}
}
