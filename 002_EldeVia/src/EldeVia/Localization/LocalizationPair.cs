/*
 * Serializable pairing of a localization ID with its localized string text.
 */
using UnityEngine;

namespace EldeVia.Localization {
	[System.Serializable]
	public struct LocalizationPair {
		public string locID;
		public string locString;
	}
}
