/*
 * Arithmetic operator choices; Add comes first and is therefore the default value.
 */
namespace EldeVia.CAT.Values {
	public enum Operator
	{
	    Add, Subtract, Multiply, Divide, Divmod, Floordiv, Exponent, Log10
	}
}
