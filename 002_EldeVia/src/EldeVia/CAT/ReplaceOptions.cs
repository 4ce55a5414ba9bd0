/*
 * Serializable pair of StringValue fields holding the old and new values for a replacement.
 */
using System;
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.CAT {
	[Serializable]
	public struct ReplaceOptions 
	{
		public StringValue oldValue;
		public StringValue newValue;
	}
}
