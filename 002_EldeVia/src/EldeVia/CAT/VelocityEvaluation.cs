/*
 * Serializable choice to accelerate or decelerate; Accelerate is the default value.
 */
namespace EldeVia.CAT {
	[System.Serializable]
	public enum VelocityEvaluation
	{
		Accelerate,
		Decelerate
	}
}
