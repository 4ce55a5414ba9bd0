/*
 * String operations; Append comes first and is therefore the default value.
 */
namespace EldeVia.CAT {
	public enum StringOperation
	{
	    Append,
	    Prepend,
	    Clear,
	    Replace,
	    ToLowerCase,
	    ToUpperCase,
	    Swap
	}
}
