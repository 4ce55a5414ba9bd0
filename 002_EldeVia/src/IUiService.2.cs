using UnityEngine;

using EldeVia.CAT;
using EldeVia.UI;

/// <summary>
/// This interface describes the common functionality of the TreatFighter UI service.
/// Screens are identified by their instance name, which is also used for the global Open and Close
/// events.
/// </summary>
public interface IUIService : EldeVia.IService
{
	/// <summary>
	/// Operations return deferreds so callers can chain on open and close finishing.
	/// </summary>
	Deferred OpenUIElement(UIWindow screen, CATContext context, Transform parent = null);
	Deferred CloseUIElement(UIWindow screen, CATContext context);

	/// <summary>
	/// The block flag is passed in along with darkening the screen.
	/// </summary>
	Deferred DarkenScreen(bool block);

	/// <summary>
	/// Closes the previous screens.  Generally used when we move between major screens like
	/// from the menu to a fight etc.
	/// </summary>
	/// <param name="current">The currently active screen</param>
	Deferred ClosePreviousScreens(UIWindow current, CATContext context);

	/// <summary>
	/// Closes all screens except for the base UI.  General used when reseting game state and
	/// reloading our base UI.
	/// </summary>
	Deferred CloseAllScreens(CATContext context);

	/// <summary>
	/// Returns whether or not the given UI element is open.
	/// </summary>
	/// <param name="screen">The name of the screen to check.</param>
	bool IsUIElementOpen(string screen);

	/// <summary>
	/// Returns the UI element that was opened through Open/Close/Closeallscreens
	/// </summary>
	/// <param name="screen">The name of the screen to check.</param>
	UIWindow GetOpenUIElement(string screen);
}
