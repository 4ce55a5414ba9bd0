/*
 * Stores a List<T> as a generic value and adds list operations: sorting, index ranges, a range
 * ordered by a per-item value, and a count. Sort and GetSortedRange build new lists, so the stored
 * list keeps its order. Restoring from storage converts each saved item to T.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System.Linq;

namespace EldeVia.CAT.Values
{
    /// <summary>
    /// base component to mmanage lists of values
    /// </summary>
    /// <typeparam name="T">type of data this component stores</typeparam>
    public class CATGenericListValueComponent<T> : CATGenericValueComponent<List<T>>, ICATListValue<T>
    {
        public IList CreateNewList()
        {
            return new List<T>();
        }

        public object GenericSort(CATContext context, SortDirection sortDirection, string fieldName = "")
        {
            return Sort(context, sortDirection, fieldName);
        }

        /// <summary>
        /// Without a field name the default comparer is used, which throws for element types that
        /// cannot be ordered; descending order is the ascending result reversed.
        /// </summary>
        public List<T> Sort(CATContext context, SortDirection sortDirection, string fieldName = "")
        {
            var returnList = new List<T>(GetValue(context));
            if (string.IsNullOrEmpty(fieldName))
            {
                returnList.Sort();
            }
            else
            {
                returnList.Sort(new FieldComparer<T>(fieldName));
            }
            if (sortDirection == SortDirection.descending)
            {
                returnList.Reverse();
            }
            return returnList;
        }

        /// <summary>
        /// Returns a new list, and throws when the range falls outside the stored list.
        /// </summary>
        public List<T> GetRange(CATContext context, int index, int count)
        {
            return GetValue(context).GetRange(index, count);
        }

        /// <summary>
        /// Each item becomes the owner of one reused context, so items that are not GameObjects
        /// give sortField a null owner. GetRange then throws if index plus count passes the end.
        /// </summary>
        public List<T> GetSortedRange(CATContext context, int index, int count, SortDirection sortDirection, UntypedValue sortField)
        {
            List<T> returnList = GetValue(context);
            CATContext newContext = new CATContext();
            if (sortDirection == SortDirection.descending)
            {
                returnList = returnList.OrderByDescending((T current) =>
                {
                    newContext.owner = current as GameObject;
                    return sortField.GetValue(newContext);
                }).ToList();
            }
            else
            {
                returnList = returnList.OrderBy((T current) =>
                {
                    newContext.owner = current as GameObject;
                    return sortField.GetValue(newContext);
                }).ToList();
            }
            return returnList.GetRange(index, count);
        }

        public int Count(CATContext context)
        {
            return GetValue(context).Count;
        }

        /// <summary>
        /// A saved value that is not enumerable leaves the list null. In a float list, a saved
        /// double 1.5 becomes 1.5f.
        /// </summary>
        public override void SetState(EldeVia.Storage.IStorageService service, Dictionary<string, object> state)
        {
            // Storage returns an array, not a List<T>; each item is converted to T.
            value = (state["value"] as IEnumerable)?.Cast<object>().Select(item => (T)System.Convert.ChangeType(item, typeof(T))).ToList();
        }
    }
}
