/*
 * Storage scope levels from None through Area; None is the default value.
 */
namespace EldeVia.Storage {
	public enum StorageLevel {
		None,
		Global,
		Account,
		Character,
		Realm,
		Area
	}

}
