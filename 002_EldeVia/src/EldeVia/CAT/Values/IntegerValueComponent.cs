/*
 * Stores an int that is read through operations. With operations A then B, a read returns
 * B.Apply(A.Apply(stored)) and a write stores A.Remove(B.Remove(val)). Restoring uses the base
 * unboxing, so the saved value must be an int.
 */
using System.Collections.Generic;

namespace EldeVia.CAT.Values
{
	public class IntegerValueComponent : CATGenericValueComponent<int>
	{
		public List<IntegerOperation> operations;

        public override int GetValue(CATContext context)
        {
            int compiled = base.GetValue(context);
            for (int i = 0; i < operations.Count; i++)
            {
                compiled = operations[i].Apply(context, compiled);
            }
            return compiled;
        }

        public override void SetValue(CATContext context, int val)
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
    }
}
