/*
 * Specializes AddToList for float elements; value defaults to a FloatValue built with
 * CATargetType.Owner.
 */
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
    public class AddToFloatListAction : AddToList<float, FloatValue, FloatListValue>
    {
        public AddToFloatListAction()
        {
            value = new FloatValue(CATargetType.Owner);
        }
    }
}
