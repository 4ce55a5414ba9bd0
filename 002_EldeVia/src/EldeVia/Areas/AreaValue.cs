using System;
using UnityEngine;
using EldeVia.CAT.Values;

namespace EldeVia.Areas {
	/// <summary>
	/// Serializable so Unity can store an Area inline in CAT script fields.
	/// </summary>
	[Serializable]	
	public class AreaValue : CATValue<Area> {						// CAT value that holds an Area.
		public AreaValue() {}										// Base constructor.
		public AreaValue(Area val) : base(val) {}					// Value constructor.
	}

	/// <summary>
	/// Component form of the same Area value.
	/// </summary>
	public class AreaValueComponent : CATGenericValueComponent<Area> {	// Component that holds an Area.
		public AreaValueComponent() : base() {}					// Field constructor.
	}
}
