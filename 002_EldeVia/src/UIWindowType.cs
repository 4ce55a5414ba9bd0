/*
 * Enumerates four window kinds: HUD, dialog, panel and popup.
 */
using UnityEngine;

public enum UIWindowType
{
	HUD,
	Dialog,
	Panel,
	Popup
}
