/*
 * Produces a new random Vector3 on each call. It takes a point inside the unit sphere, scales it
 * per axis by range, shifts it by offset, then pushes each axis out to at least the minimum
 * magnitude.
 */
using UnityEngine;

namespace EldeVia.CAT.Values {
    public class RandomVector3Value : CATCustomValueComponent<Vector3> {
		
		public Vector3Value range;
		public Vector3Value offset;
		public Vector3Value minimum;
		
		public override Vector3 GetValue(CATContext context) {
			Vector3 rangeValue = range.GetValue(context);
			Vector3 offsetValue = offset.GetValue(context);
			Vector3 minValue = minimum.GetValue(context);

			Vector3 result = Vector3.Scale(Random.insideUnitSphere, rangeValue) + offsetValue;

			// An axis below the minimum keeps its sign, so x = -0.2 with minimum 0.5 becomes -0.5.
			// An axis of exactly zero becomes +minimum.
			if (Mathf.Abs(result.x) < minValue.x) {
				if (result.x != 0) {
					result.x = (result.x / Mathf.Abs(result.x)) * minValue.x;
				} else {
					result.x = minValue.x;
				}
			}
			if (Mathf.Abs(result.y) < minValue.y) {
				if (result.y != 0) {
					result.y = (result.y / Mathf.Abs(result.y)) * minValue.y;
				} else {
					result.y = minValue.y;
				}
			}
			if (Mathf.Abs(result.z) < minValue.z) {
				if (result.z != 0) {
					result.z = (result.z / Mathf.Abs(result.z)) * minValue.z;
				} else {
					result.z = minValue.z;
				}
			}
			
			return result;
		}
	}
}
