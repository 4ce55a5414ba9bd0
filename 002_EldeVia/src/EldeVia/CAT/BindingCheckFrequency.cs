/*
 * Enumerates binding check frequencies, from Unity's update hooks through lengthening intervals to
 * Never; Update, being first, is the default value.
 */
namespace EldeVia.CAT {
	/// <summary>
	/// Binding check frequency.
	/// </summary>
	public enum BindingCheckFrequency
	{
		Update,
		FixedUpdate,
		EndOfFrame,
		TenTimesPerSecond,
		FiveTimesPerSecond,
		TwicePerSecond,
		EverySecond,
		EveryTwoSeconds,
		EveryFiveSeconds,
		EveryTenSeconds,
		EveryFifteenSeconds,
		EveryThirtySeconds,
		EveryMinute,
		EveryFiveMinutes,
		EveryTenMinutes,
		Never
	}
}
