namespace EldeVia.CAT {
	/// <summary>
	/// Storage key
	/// </summary>
	public enum StorageKeyType {
		/// <summary>
		/// ClassName is zero, so an unset field keys storage by class name.
		/// </summary>
		ClassName,
		InstanceName
	}
}
