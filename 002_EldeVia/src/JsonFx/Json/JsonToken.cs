using System;

namespace JsonFx.Json
{
	/// <summary>
	/// Defines all valid tokens
	/// </summary>
	enum JsonToken
	{
		/// <summary>
		/// End is zero, so a default token value reads as End.
		/// </summary>
		End = 0,
		Undefined,
		Null,
		False, True,
		NaN, PositiveInfinity, NegativeInfinity,
		Number,
		String,
		ArrayStart, ArrayEnd,
		ObjectStart, ObjectEnd,
		NameDelim, ValueDelim,
		UnquotedName
	}
}
