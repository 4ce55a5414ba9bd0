using System;
using System.Runtime.CompilerServices;
using UnityEngine;


namespace EldeVia.CAT.Values {

	/// <summary>
	/// Non-generic base interface for CATValues
	/// </summary>
	public interface ICATValue
	{	
		/// <summary>
		/// Gives the value a name within a ValueHolder.
		/// </summary>
		void SetNameSpace(ValueHolder ns, string name);
		object GetGenericValue(CATContext context);
		void SetGenericValue(CATContext context, object val);
		/// <summary>
		/// The once flag defaults to false, so a subscription stays on unless asked for one event.
		/// </summary>
		EventSubscription Subscribe(CATContext context, Action<CATEvent> callback, bool once = false);

		Type GetValueType();
	    void MarkChanged(CATContext context);
	}

	/// <summary>
	/// Base interface for CATValues.
	/// </summary>
	/// <typeparam name="T"></typeparam>
	public interface ICATValue<T> : ICATValue
	{
	    /// <summary>
	    /// Gets the Value
	    /// </summary>
	    T GetValue(CATContext context);

	    /// <summary>
	    /// Sets the Value
	    /// </summary>
	    /// <param name="val"></param>
	    void SetValue(CATContext context, T val);
	}
	
}
