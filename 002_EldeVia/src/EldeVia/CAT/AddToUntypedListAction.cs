/*
 * Specializes AddToList for object elements; value defaults to an UntypedValue built with
 * CATargetType.Owner.
 */
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
    public class AddToUntypedListAction : AddToList<object, UntypedValue, UntypedListValue>
    {
        public AddToUntypedListAction()
        {
            value = new UntypedValue(CATargetType.Owner);
        }
    }
}
