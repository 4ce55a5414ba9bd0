/*
 * Run orderings: serial, parallel or a single random pick; serial is the default.
 */
namespace EldeVia.CAT {
	public enum RunType
	{
	    serial,
	    parallel,
	    singleRandom
	}
}
