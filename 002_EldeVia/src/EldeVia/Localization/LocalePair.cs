/*
 * Serializable pairing of a locale ID string with its Locale object.
 */
namespace EldeVia.Localization {
	[System.Serializable]
	public struct LocalePair {
		public string localeID;
		public Locale locale;
	}
}
