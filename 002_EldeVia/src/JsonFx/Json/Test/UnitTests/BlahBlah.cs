/*
 * Five-value enum in the unit-test namespace, None through Four.
 */
namespace JsonFx.Json.Test.UnitTests
{
	public enum BlahBlah { None, One, Two, Three, Four }
}
