namespace EldeVia.CAT {
	/// <summary>
	/// CATarget type.
	/// </summary>
	public enum CATargetType
	{
	    /// <summary>
	    /// None is zero, so an unset field reads as None.
	    /// </summary>
	    None,
	    Player,
	    Owner,
	    Targeted,
	    Named,
	    Tagged,
	    Local,
	    Global
	}
}
