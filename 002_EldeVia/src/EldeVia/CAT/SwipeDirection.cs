/*
 * Four swipe directions; Up holds zero and is therefore the default.
 */
namespace EldeVia.CAT {
	public enum SwipeDirection
	{
	    Up, 
	    Down, 
	    Left, 
	    Right
	}
}
