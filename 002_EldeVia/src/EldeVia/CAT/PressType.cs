/*
 * Press phase, Down or Up; Down holds zero and is the default.
 */
namespace EldeVia.CAT {
	public enum PressType
	{
	    Down,
	    Up,
	}
}
