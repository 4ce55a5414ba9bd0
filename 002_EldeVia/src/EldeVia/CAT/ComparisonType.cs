/*
 * Comparison kinds; None sits mid-list, so default(ComparisonType) is Equal, not None.
 */
namespace EldeVia.CAT {
	public enum ComparisonType
	{
		Equal,
		NotEqual,
		GreaterThan,
		LessThan,
		InRange,
		None,
		GreaterThanOrEqualTo,
		LessThanOrEqualTo
	}
}
