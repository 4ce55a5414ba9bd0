namespace EldeVia.CAT {
	/// <summary>
	/// Movement type.
	/// </summary>
	public enum MovementType
	{
		/// <summary>
		/// Duration is zero and is the default movement type.
		/// </summary>
		Duration,
		Speed,
		Continuous
	}
}
