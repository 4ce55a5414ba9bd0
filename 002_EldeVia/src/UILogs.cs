/*
 * Shows Unity log messages in a scrollable list. It adds one entry per message and scrolls to the
 * bottom while the list is visible.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UILogListentry : MonoBehaviour {
	[SerializeField]
	Text logText;

	public void SetText(string text) {
		logText.text = text;
	}
}

public class UILogs : MonoBehaviour {
	[SerializeField]
	UILogListentry uiLogListentryPrefab;
	[SerializeField]
	RectTransform listContainer;
	[SerializeField]
	ScrollRect scrollView;

	List<UILogListentry> instantiatedlogEntries;

	bool isShowing;
	bool isRunning;

	void Awake() {
		// The object starts hidden, since isShowing is false until toggled.
		gameObject.SetActive(isShowing);
	}

	public void Init() {
		// Init must be called for entries to appear. From then on, entries are added even while
		// the list is hidden.
		Application.logMessageReceived += OnLogMessageReceived;
	}

	public void OnShowHideClick() {
		isShowing = !isShowing;
		gameObject.SetActive(isShowing);
		// isRunning stops a second scroll from starting while one is pending. The isShowing check
		// means the coroutine only starts while the object is active.
		if (isShowing && !isRunning) {
			StartCoroutine(ScrollToBottom());
		}
	}

	void OnLogMessageReceived(string logString, string stackTrace, LogType type) {
		UILogListentry entry = Instantiate(uiLogListentryPrefab, listContainer);
		entry.SetText(logString + " - " + stackTrace);


		if (isShowing && !isRunning) {
			StartCoroutine(ScrollToBottom());
		}
	}

	IEnumerator ScrollToBottom() {
		isRunning = true;
		// Waiting for the end of the frame lets the layout take in new entries before scrolling. A
		// value of 0 is the bottom.
		yield return new WaitForEndOfFrame();

		scrollView.verticalNormalizedPosition = 0f;
		isRunning = false;
	}

	void OnApplicationQuit() {
		StopAllCoroutines();
		Application.logMessageReceived -= OnLogMessageReceived;
	}
}
