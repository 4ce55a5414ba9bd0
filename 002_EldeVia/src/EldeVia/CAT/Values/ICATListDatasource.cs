using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace EldeVia.CAT.Values {
	/// <summary>
	/// Defines a class type that dynamically populates Collection Views (list views)
	/// </summary>
	public interface ICATListDatasource
	{
	    /// <summary>
	    /// The number of elements in the list.
	    /// </summary>
	    int Count(CATContext context);
	}


	/// <summary>
	/// Defines a class type that dynamically populates Collection Views (list views)
	/// </summary>
	public interface ICATListDatasource<T> : ICATListDatasource
	{
	    /// <summary>
	    /// Retrieves a range of elements from the list.  Used to dynamically instantiate list item Views and fill them with data.
	    /// </summary>
	    List<T> GetRange(CATContext context, int index, int count);
	}
}
