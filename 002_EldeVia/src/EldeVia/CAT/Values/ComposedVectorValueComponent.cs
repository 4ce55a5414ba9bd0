/*
 * Reads three float values multiplied by a shared scale: x 1, y 2, z 3 with scale 2 give (2,4,6).
 * Writing divides each component by scale, so a scale of 0 writes infinities or NaN.
 */
using UnityEngine;

namespace EldeVia.CAT.Values
{
	public class ComposedVectorValueComponent : CATCustomValueComponent<Vector3>
	{
		public FloatValue x;
		public FloatValue y;
		public FloatValue z;
		public FloatValue scale;

		public override Vector3 GetValue(CATContext context)
		{
			float s = scale.GetValue(context);
			return new Vector3(x.GetValue(context) * s, y.GetValue(context) * s, z.GetValue(context) * s);
		}

		public override void SetValue(CATContext context, Vector3 val)
		{
			float s = scale.GetValue(context);
			x.SetValue(context, val.x / s);
			y.SetValue(context, val.y / s);
			z.SetValue(context, val.z / s);
		}
    }
}
