/*
 * Stores a float that is read through operations. With operations A then B, a read returns
 * B.Apply(A.Apply(stored)) and a write stores A.Remove(B.Remove(val)). An empty list reads and
 * writes the value unchanged.
 */
using System;
using System.Collections.Generic;

namespace EldeVia.CAT.Values
{
	public class FloatValueComponent : CATGenericValueComponent<float>
	{
		public List<FloatOperation> operations;

        public override float GetValue(CATContext context)
        {
            float compiled = base.GetValue(context);
            for (int i = 0; i < operations.Count; i++)
            {
                compiled = operations[i].Apply(context, compiled);
            }
            return compiled;
        }

        public override void SetValue(CATContext context, float val)
        {
            if (operations.Count > 0)
            {
                for (int i = operations.Count - 1; i >= 0; i--)
                {
                    val = operations[i].Remove(context, val);
                }
            }
            base.SetValue(context, val);
        }

        /// <summary>
        /// Convert.ToSingle accepts any numeric saved type, such as a double, where the base
        /// unboxing needs a float.
        /// </summary>
        public override void SetState(EldeVia.Storage.IStorageService service, Dictionary<string, object> state)
        {
            value = Convert.ToSingle(state["value"]);
        }
    }
}
