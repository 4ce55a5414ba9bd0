using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
    /// <summary>
    /// Reads the object at an index of an untyped list.
    /// </summary>
    public class GetUntypedValueAtIndexAction : GetAtIndex<object, UntypedValue, UntypedListValue>
    {
        public GetUntypedValueAtIndexAction()
        {}
    }
}
