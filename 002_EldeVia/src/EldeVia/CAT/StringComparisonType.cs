/*
 * String comparison kinds; Same, listed first, is the default value.
 */
namespace EldeVia.CAT {
	public enum StringComparisonType
	{
	    Same,
	    Different,
	    Contains
	}
}
