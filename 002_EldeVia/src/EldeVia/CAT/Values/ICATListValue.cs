using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace EldeVia.CAT.Values {
	/// <summary>
	/// A non-generic interface for sortable ListValues
	/// </summary>
	public interface ICATListValue
	{
	    /// <summary>
	    /// Processes the sort request and returns the sorted list.
	    /// </summary>
	    object GenericSort(CATContext context, SortDirection direction, string sortField = "");
	    
	    /// <summary>
	    /// Create a new Value of the same List type as this Value.
	    /// </summary>
	    IList CreateNewList();
	}

	/// <summary>
	/// Defines a value that manages a list of elements
	/// </summary>
	public interface ICATListValue<T> : ICATValue<List<T>>, ICATListValue, ICATListDatasource<T>, ICATValue, ICATListDatasource
	{

    	/// <summary>
    	/// Returns a new list that is sorted by the specified direction and (optional) sort field
    	/// </summary>
    	/// <param name="context"></param>
    	/// <param name="direction"></param>
    	/// <param name="sortField">Optional.  The name of a field or property in the list item to sort by.</param>
	    new List<T> Sort(CATContext context, SortDirection direction, string sortField = "");

	    /// <summary>
	    /// Returns a new sorted range of items from the list
	    /// </summary>
	    /// <param name="context"></param>
	    /// <param name="index"></param>
	    /// <param name="count"></param>
	    /// <param name="sortDirection"></param>
	    /// <param name="sortField"></param>
	    List<T> GetSortedRange(CATContext context, int index, int count, SortDirection sortDirection, UntypedValue sortField);
	}
}
