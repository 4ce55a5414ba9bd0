/*
 * Keeps a registry of open windows keyed by the name of each instantiated copy, and opens and
 * closes them through UIWindow. Opening instantiates a prefab under a mount point, registers it,
 * and raises "<name>Open" once it has opened. Closing unregisters the window at once, and after
 * the close finishes raises "<name>Close" and destroys the copy. Initialize must run first: it
 * creates the canvas copy and one object per supported screen resolution.
 */
using System;
using System.Collections.Generic;
using EldeVia.CAT;

using System.Linq;
using UnityEngine;

public class UIService : EldeVia.ServiceBehaviour, IUIService, EldeVia.IService {
	public Canvas MainCanvas;

	/// <summary>
	/// Unity names an instantiated copy after its prefab with "(Clone)" appended, so keys and event
	/// names carry that suffix.
	/// </summary>
	Dictionary<string, EldeVia.UI.UIWindow> _activeUIElements = new Dictionary<string, EldeVia.UI.UIWindow>();
	public List<GameObject> SupportedResolutionsGO { get; private set; }

	public void Initialize(EldeVia.Conductor conductor) {
		// The field is replaced by the instance, so later lookups use the copy in the scene.
		MainCanvas = Instantiate(MainCanvas);

        SupportedResolutionsGO = new List<GameObject>();
        foreach (Resolution resolution in Screen.resolutions){
            GameObject resGo = new GameObject();
            resGo.transform.parent = transform;
            ResolutionComponent resComp = resGo.AddComponent<ResolutionComponent>();
            resComp.Resolution = resolution;
            resGo.name = resComp.ResolutionString;
            SupportedResolutionsGO.Add(resGo);
        }
	}
	private Transform GetMountPointForWindow(EldeVia.UI.UIWindow screen, Transform parent) {
		if (parent != null) {
			return parent;
		}

		// Without an explicit parent, the window goes under the canvas child named after its
		// window type, for example Panel for UIWindowType.Panel.
		return MainCanvas.transform.Find(screen.windowType.ToString());
	}

	public Deferred OpenUIElement(EldeVia.UI.UIWindow screen, CATContext context, Transform parent = null) {
		// Opening a Panel first closes every open window except HUD ones. Those closes are started
		// but not awaited.
		if (screen.windowType == UIWindowType.Panel) {
			// The list is built before closing because CloseUIElement removes entries from the
			// dictionary, which cannot change while it is being enumerated.
			List<EldeVia.UI.UIWindow> closeList = new List<EldeVia.UI.UIWindow>();
			foreach (EldeVia.UI.UIWindow browse in _activeUIElements.Values) {
				if (browse != null && browse.windowType != UIWindowType.HUD) {
					closeList.Add(browse);
				}
			}

			foreach (EldeVia.UI.UIWindow close in closeList) {
				CloseUIElement(close, context);
			}
		}

		parent = GetMountPointForWindow(screen, parent);

		EldeVia.UI.UIWindow window = Instantiate(screen, parent);
		// Opening a second copy with the same name replaces the earlier entry.
		_activeUIElements[window.name] = window;

		return window.Open(context).AddCallback((result, args) => {
				EldeVia.CAT.CATEventManager.FireGlobalEvent(window.gameObject, window.name + "Open", window);
				return result;
			}
		);
	}

	public Deferred CloseUIElement(EldeVia.UI.UIWindow window, CATContext context) {
		// Removal comes first, so the window counts as closed while its stop actions still run.
		_activeUIElements.Remove(window.name);
		return window.Close(context).AddCallback((result, args) => {
				EldeVia.CAT.CATEventManager.FireGlobalEvent(null, window.name + "Close", window);
				Destroy(window.gameObject);
				return result;
			}
		);
	}

	public Deferred ClosePreviousScreens(EldeVia.UI.UIWindow current, CATContext context) {
		List<Deferred> deferreds = new List<Deferred>();

		// ToList copies the values because each close removes from the dictionary during the loop.
		foreach (EldeVia.UI.UIWindow browse in _activeUIElements.Values.ToList()) {
			if (browse.name != current.name) {
				deferreds.Add(CloseUIElement(browse, context));
			}
		}

		return Deferred.GatherResults(deferreds);
	}

	public Deferred CloseAllScreens(CATContext context) {
		List<Deferred> deferreds = new List<Deferred>();
		List<EldeVia.UI.UIWindow> closeList = new List<EldeVia.UI.UIWindow>();
		foreach (EldeVia.UI.UIWindow browse in _activeUIElements.Values) {
			if (browse != null && browse.windowType != UIWindowType.HUD) {
				closeList.Add(browse);
			}
		}

		foreach (EldeVia.UI.UIWindow close in closeList) {
			deferreds.Add(CloseUIElement(close, context));
		}

		return Deferred.GatherResults(deferreds);
	}

	public bool IsUIElementOpen(String screen) {
		return _activeUIElements.ContainsKey(screen) ? true : false;
	}

	public EldeVia.UI.UIWindow GetOpenUIElement(string window) {
		return _activeUIElements.ContainsKey(window) ? _activeUIElements[window] : null;
	}

	public Deferred DarkenScreen(bool block) {
		// not implemented
		return null;
	}

	public Deferred Stop() {
		return Deferred.Succeed(true);
	}
}
