/*
 * Specializes AddToList for string elements; value defaults to a StringValue built with
 * CATargetType.Owner.
 */
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
    public class AddToStringListAction : AddToList<string, StringValue, StringListValue>
    {
        public AddToStringListAction()
        {
            value = new StringValue(CATargetType.Owner);
        }
    }
}
