/*
 * Toggle states to match against; Either holds zero and is the default.
 */
namespace EldeVia.CAT {
	public enum UIToggleState
	{
	    Either, 
	    ToggleOff, 
	    ToggleOn
	}
}
