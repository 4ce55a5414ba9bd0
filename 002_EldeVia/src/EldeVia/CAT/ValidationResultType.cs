/*
 * Validation result severity, Warning or Error; Warning is the default value.
 */
namespace EldeVia.CAT {
	public enum ValidationResultType
	{
		Warning,
		Error
	}
}
