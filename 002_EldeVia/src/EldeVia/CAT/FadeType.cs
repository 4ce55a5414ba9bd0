/*
 * Fade directions; Out comes first, so it is the default value.
 */
namespace EldeVia.CAT {
	public enum FadeType
	{
	    Out,
	    In,
	}
}
