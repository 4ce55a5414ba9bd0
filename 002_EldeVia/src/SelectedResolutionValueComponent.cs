/*
 * CAT value that reads and writes the player's chosen resolution. Reading matches the saved
 * resolution text against the resolution objects the UI service built. Writing saves the choice to
 * PlayerPrefs, applies it with the current full-screen state kept, and raises an event named after
 * this component.
 */
using System.Collections;
using System.Collections.Generic;
using EldeVia;
using EldeVia.CAT.Values;
using EldeVia.CAT;
using UnityEngine;
using UnityEngine.UI;

public class SelectedResolutionValueComponent : CATCustomValueComponent<GameObject> {
	public string SelectedValue;

	public override GameObject GetValue(CATContext context) {
		// The concrete UIService is needed for SupportedResolutionsGO, which its Initialize fills.
		UIService uiService = Conductor.instance.GetLocalServiceByInterface<IUIService>() as UIService;

		// Until a choice is saved, the monitor's current resolution text is the key. If no object
		// has that text, null is returned.
		string myRes = PlayerPrefs.GetString("SelectedResolution", Screen.currentResolution.ToString());
		foreach (GameObject go in uiService.SupportedResolutionsGO) {
			if(go.GetComponent<ResolutionComponent>().ResolutionString == myRes) {
				SelectedValue = go.GetComponent<ResolutionComponent>().ResolutionString;
				return go;
			}
		}
		return null;
	}

	public override void SetValue(CATContext context, GameObject val) {
		ResolutionComponent resolution = val.GetComponent<ResolutionComponent>();
		// An object without a ResolutionComponent leaves the saved choice unchanged.
		if (resolution == null) {
			return;
		}

		PlayerPrefs.SetString("SelectedResolution", resolution.ResolutionString);
		PlayerPrefs.SetInt("SelectedResolutionWidth", resolution.Resolution.width);
		PlayerPrefs.SetInt("SelectedResolutionHeight", resolution.Resolution.height);
		PlayerPrefs.SetInt("SelectedResolutionRefreshRate", resolution.Resolution.refreshRate);
		StartCoroutine(DelayUpdate(resolution));

		valueHolder.FireEvent(this.name, val);
	}

	private IEnumerator DelayUpdate(ResolutionComponent resolution) {
		// A coroutine runs up to its first yield when started, so the resolution changes during
		// SetValue.
		Screen.SetResolution(resolution.Resolution.width, resolution.Resolution.height, Screen.fullScreen, resolution.Resolution.refreshRate);
		yield return new WaitForEndOfFrame();
	}
}
