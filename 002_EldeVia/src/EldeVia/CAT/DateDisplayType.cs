/*
 * Date display styles; Normal comes first and is therefore the default value.
 */
namespace EldeVia.CAT {
	public enum DateDisplayType
	{
		Normal,
		Formatted,
		Delta
	}
}
