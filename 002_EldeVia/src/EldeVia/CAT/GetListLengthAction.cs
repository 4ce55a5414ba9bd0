/*
 * Reads the list a ValueReference resolves to and stores its element count into another value, as
 * a single instant step.
 */
using UnityEngine;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
    [CATegory("Action/Values")]
    [CATDescription("Gets the length of the list pointed to by targetList and saves it in storeIn.",
        "targetList: The list to get the length of (can be any list type)",
        "storeIn: The value to save the list length into.")]
    public class GetListLengthAction : CATInstantAction
    {
        /// <summary>
        /// The list to get the length of (can be any list type)
        /// </summary>
        [Tooltip("The list to get the length of (can be any list type)")]
        public ValueReference targetList;
        /// <summary>
        /// The value to save the list length into.
        /// </summary>
        [Tooltip("The value to save the list length into.")]
        public ValueReference storeIn;


        public GetListLengthAction()
        {}

        protected override void DoAction(CATContext context)
        {
            // Casting to the non-generic IList accepts a list of any element type; for a
            // three-element list, storeIn receives the integer 3.
            var list = targetList.GetValue(context).GetGenericValue(context) as System.Collections.IList;
            storeIn.SetValue(context, list.Count);
        }

        public override System.Collections.Generic.List<ValidationResult> Validate()
        {
            // Both the source list reference and the destination reference go through field
            // validation.
            var ret = base.Validate();
            ret.AddRange(ValidateField(nameof(targetList)));
            ret.AddRange(ValidateField(nameof(storeIn)));
            return ret;
        }
    }
}
