/*
 * Vector comparison kinds; Equal, listed first, is the default value.
 */
namespace EldeVia.CAT {
	public enum VectorComparisonType
	{
		Equal,
		NotEqual,
		Magnitude,
		DotProduct,
		Distance
	}
}
