namespace EldeVia.CAT {
	/// <summary>
	/// Color operator.
	/// </summary>
	public enum ColorOperator
	{
		/// <summary>
		/// Stored by index, so append new operators rather than inserting them.
		/// </summary>
		Add,
		Subtract,
		Multiply,
		Divide,
		Average,
		Invert,
		Darken,
		Lighten,
		Transparent,
		Opaque
	}
}
