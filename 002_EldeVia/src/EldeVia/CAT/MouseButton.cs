/*
 * Mouse button choices; Any is last, so the default value is Left, not Any.
 */
namespace EldeVia.CAT {
	public enum MouseButton
	{
	    Left,
	    Right,
	    Middle,
	    Any
	}
}
