/*
 * Debug message severity levels from Normal up to Error; Normal is the default.
 */
namespace EldeVia.CAT {
	public enum DebugTypes
	{
	    Normal,
	    Warning,
	    Error
	}
}
