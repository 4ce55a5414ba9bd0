/*
 * Empties whatever list a ValueReference resolves to in the current context, as a single instant
 * step, and passes targetList to field validation.
 */
using System;
using UnityEngine;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
    [CATegory("Action/Values")]
    [CATDescription("Clears the list pointed to by targetList.",
        "targetList: The list to be cleared (can be any type)")]
    public class ClearListValueAction : CATInstantAction
    {
        /// <summary>
        /// The list to be cleared (can be any type)
        /// </summary>
        [Tooltip("The list to be cleared (can be any type)")]
        public ValueReference targetList;

        public ClearListValueAction()
        { }

        protected override void DoAction(CATContext context)
        {
            // Going through the non-generic IList lets one action clear a list of any element
            // type; a resolved value that is not an IList is left untouched rather than raising an
            // error.
            var list = targetList.GetValue(context).GetGenericValue(context) as System.Collections.IList;
            if (list != null)
                list.Clear();
        }

        public override System.Collections.Generic.List<ValidationResult> Validate()
        {
            var ret = base.Validate();
            ret.AddRange(ValidateField(nameof(targetList)));
            return ret;
        }
    }
}
