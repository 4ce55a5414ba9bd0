/*
 * Reads the element at an integer index from a list value and writes it into a referenced
 * variable. Negative indices count back from the end, so -1 yields the last element.
 */
using System.Collections.Generic;

namespace EldeVia.CAT.Values
{
    /// <summary>
    /// Given a list index and a list, get an object at that index.
    /// </summary>
    [CATDescription("Gets an object from a specific index in a list and sets it to a value.", new string[]{
        "index: The index to get the value at.",
        "valueList: The list to get the value from.",
        "setTo: The value to set the object to.",
    })]
    [CATegory("Action/Values/Lists")]
    public class GetAtIndex<T, V, L> : CATInstantAction where V : CATValue<T> where L : CATValue<List<T>>
    {
        public IntegerValue index;
        public L valueList;

        // Receives the element through ValueReference.SetValue with T as the type argument, so a
        // missing entry is created as a CATValue of T.
        public ValueReference storeIn;
        
        protected override void DoAction(CATContext context)
        {
            List<T> listValue = valueList.GetValue(context);
            if (listValue == null)
            {
                UnityEngine.Debug.LogError("List was not initialized!", gameObject);
                return;
            }

            int listIndex = index.GetValue(context);
            // Rejects indices at or beyond Count, and any negative index on an empty list, which
            // the wrapping loop below could never make valid.
            if (listIndex >= listValue.Count || (listIndex < 0 && listValue.Count == 0))
            {
                UnityEngine.Debug.LogError("Invalid List Index.", this);
                return;
            }

            // Wraps a negative index by adding Count until it is non-negative; with Count 3, -4
            // becomes -1 and then 2.
            while (listIndex < 0)
            {
                listIndex += listValue.Count;
            }

            storeIn.SetValue(context, listValue[listIndex]);
        }
    }
}
