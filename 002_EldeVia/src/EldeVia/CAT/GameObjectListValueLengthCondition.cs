/*
 * List-length condition for GameObject lists. The constructor sets its target list to read from
 * the owner target.
 */
using CATValues = EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.CAT
{
    public class GameObjectListValueLengthCondition : CATValues.ListLengthCondition<GameObject, CATValues.GameObjectListValue>
    {
        public GameObjectListValueLengthCondition()
        {
            this.targetValue = new CATValues.GameObjectListValue(CATargetType.Owner);
        }
    }
}
