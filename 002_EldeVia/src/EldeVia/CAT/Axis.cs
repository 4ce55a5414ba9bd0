namespace EldeVia.CAT {
	/// <summary>
	/// Axis.
	/// </summary>
	public enum Axis
	{
		/// <summary>
		/// Values map to the X, Y and Z components of a vector.
		/// </summary>
		X,
		Y,
		Z
	}
}
