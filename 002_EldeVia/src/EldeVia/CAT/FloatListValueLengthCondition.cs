/*
 * List-length condition for float lists. The constructor sets its target list to read from the
 * owner target.
 */
using CATValues = EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.CAT
{
    public class FloatListValueLengthCondition : CATValues.ListLengthCondition<float, CATValues.FloatListValue>
    {
        public FloatListValueLengthCondition()
        {
            this.targetValue = new CATValues.FloatListValue(CATargetType.Owner);
        }
    }
}
