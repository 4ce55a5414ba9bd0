/*
 * Contract for the UI service: open and close windows as Deferred operations, close groups of
 * them, and look up open windows by name.
 */
using UnityEngine.UI;
using UnityEngine;
using System;

using EldeVia;
using EldeVia.CAT;

public interface IUIService : IService {
	EldeVia.UI.UIWindow GetOpenUIElement(string screen);
	Deferred OpenUIElement(EldeVia.UI.UIWindow window, CATContext context, Transform parent = null);
	Deferred CloseUIElement(EldeVia.UI.UIWindow window, CATContext context);
	Deferred ClosePreviousScreens(EldeVia.UI.UIWindow current, CATContext context);
	Deferred CloseAllScreens(CATContext context);
	Deferred DarkenScreen(bool block);
	bool IsUIElementOpen(String screen);
}
