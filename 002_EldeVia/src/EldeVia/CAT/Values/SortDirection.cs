/*
 * Sort order taken by ICATListValue sorting; ascending holds zero and is the default.
 */
namespace EldeVia.CAT.Values {
	public enum SortDirection
	{
	    ascending, descending
	}
}
