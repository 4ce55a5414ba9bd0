/*
 * Specializes AddToList for int elements; value defaults to an IntegerValue built with
 * CATargetType.Owner.
 */
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
    public class AddToIntegerListAction : AddToList<int, IntegerValue, IntegerListValue>
    {
        public AddToIntegerListAction()
        {
            value = new IntegerValue(CATargetType.Owner);
        }
    }
}
