namespace EldeVia.CAT {
	/// <summary>
	/// Particle Trigger Type
	/// </summary>
	public enum ParticleTriggerType
	{
		/// <summary>
		/// enterExit is zero and is the default trigger type.
		/// </summary>
		enterExit,
		insideOutside
	}
}
