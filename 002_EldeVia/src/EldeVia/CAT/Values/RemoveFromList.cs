/*
 * Removes from a list value either the first element equal to a resolved value or, with
 * removeAllInstances, every equal element, then marks the list changed. A null list logs a warning
 * and changes nothing. Validation warns when there is nothing to remove or when the list is a
 * literal rather than a reference.
 */
using System.Collections.Generic;

namespace EldeVia.CAT.Values
{
    /// <summary>
    /// Removes a value from a list
    /// </summary>
    [CATDescription("Removes a value from a list.", new string[]{
        "value: The value to remove from the list.",
        "valueList: The list to remove from.",
        "removeAllInstances: Instead of removing only the first found instance of the value, remove all instances of the value from the list."
    })]
    [CATegory("Action/Values/Lists")]
    public class RemoveFromList<T, V, L> : CATInstantAction where V : CATValue<T> where L : CATValue<List<T>>
    {
        public V value;
        public L valueList;
        public bool removeAllInstances = false;
        
        protected override void DoAction(CATContext context)
        {
            List<T> listValue = valueList.GetValue(context);
            if (listValue == null)
            {
                UnityEngine.Debug.LogWarning("List was not initialized!", gameObject);
                return;
            }

            if (removeAllInstances)
            {
                // The predicate calls Equals on each list element and resolves value again for
                // every element it tests.
                listValue.RemoveAll((T z) =>
                {
                    return z.Equals(value.GetValue(context));
                });
            }
            else
            {
                // List.Remove drops only the first match and leaves the list unchanged when no
                // element matches.
                listValue.Remove(value.GetValue(context));
            }

            // Runs even when nothing matched, so a change is signalled either way.
            valueList.MarkChanged(context);
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();

            results.AddRange(ValidateField("value"));
            results.AddRange(ValidateField("valueList"));
            if (value != null)
            {
                // A value-type literal cannot be null and always counts as something to remove;
                // only a null or reference-type literal with no reference target warns.
                if (value.value == null || !value.value.GetType().IsValueType)
                {
                    if (value.referenceTarget.type == CATargetType.None)
                        results.Add(ValidationResult.Warning(this, "value", "No value to remove is specified, so nothing will happen."));
                }
            }


            if (valueList != null)
            {
                if (!valueList.IsReference)
                {
                    results.Add(ValidationResult.Warning(this, "valueList", "Target list is not a reference so nothing useful will happen."));
                }
            }

            return results;
        }
    }
}
