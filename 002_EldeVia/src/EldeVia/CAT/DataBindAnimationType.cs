/*
 * Data-bind animation kinds; None comes first and is therefore the default value.
 */
namespace EldeVia.CAT {
	public enum DataBindAnimationType
	{
	    None,
	    Duration,
	    Speed
	}
}
