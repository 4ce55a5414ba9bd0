using UnityEngine;

namespace EldeVia.CAT {
	/// <summary>
	/// Control the camera with this mode
	/// </summary>
	public enum ControllerMode2D {
		/// <summary>
		/// TopDownMode is zero, so it is the default for a new field.
		/// </summary>
		TopDownMode,
		SideScrollMode
	}
}
