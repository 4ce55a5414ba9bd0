using System;

namespace EldeVia.CAT {
	/// <summary>
	/// The type of action to take when this action is triggered.
	/// </summary>
	[Flags]
	public enum CATActionType
	{
	    /// <summary>
	    /// Flags enum with power-of-two values so they combine, for example Stop | Complete is 5.
	    /// </summary>
	    None = 0,
	    Stop = 1,
	    Else = 2,
	    Complete = 4
	}
}
