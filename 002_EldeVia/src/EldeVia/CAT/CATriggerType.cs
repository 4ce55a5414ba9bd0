namespace EldeVia.CAT {
	/// <summary>
	/// Trigger Action Types
	/// </summary>
	[System.Serializable]
	public enum CATriggerType
	{
	    /// <summary>
	    /// Serializable and stored as an integer, so keep this order when adding types.
	    /// </summary>
	    FiresOnAndOff,
	    FiresOnOnly,
	    TargetedTrigger
	}
}
