/*
 * Object comparison kinds; IsNull comes first and is therefore the default value.
 */
namespace EldeVia.CAT {
	public enum ObjectComparisonType
	{
	    IsNull,
	    Equal,
	    NotEqual,
	    In,
	    NotIn
	}
}
