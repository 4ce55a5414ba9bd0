namespace EldeVia.Storage {
	/// <summary>
	/// Storage levels that only a value holder reads. ValueOnly lies outside the StorageLevel names:
	/// a holder set to it saves its own values (keyed as far down as Area) but does not queue a save
	/// of the state machine beside it.
	/// </summary>
	public static class ValueStorageLevel {
		public const StorageLevel ValueOnly = (StorageLevel)(-1);
	}
}
