/*
 * Applies full-screen or windowed mode with the resolution saved in PlayerPrefs by the resolution
 * picker. It falls back to the monitor's current resolution for any key not yet saved, then waits
 * for the end of the frame.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

namespace EldeVia.UI {
	[EldeVia.CAT.CATegory("Action/UI")]
	
	public class SetFullScreenAction : EldeVia.CAT.CATYieldAction {
		public EldeVia.CAT.Values.BoolValue isFullScreen;
		protected override IEnumerator DoAction(EldeVia.CAT.CATContext context) {

			int width = PlayerPrefs.GetInt("SelectedResolutionWidth", Screen.currentResolution.width);
			int height = PlayerPrefs.GetInt("SelectedResolutionHeight", Screen.currentResolution.height);
			int refreshRate = PlayerPrefs.GetInt("SelectedResolutionRefreshRate", Screen.currentResolution.refreshRate);
			Screen.SetResolution(width, height, isFullScreen.GetValue(context), refreshRate);
			yield return new WaitForEndOfFrame();
		}
	}
}
