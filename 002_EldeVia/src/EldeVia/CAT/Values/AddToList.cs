/*
 * Appends a value resolved from the context to a list value. When the list is null, an empty list
 * is created and stored first. The add is optionally skipped when an equal item is already
 * present, and after an add the list is marked changed.
 */
using System.Collections.Generic;

namespace EldeVia.CAT.Values
{
    /// <summary>
    /// Adds a value to a list
    /// </summary>
    [CATDescription("Adds a value to a list.", new string[]{
        "value: The value to add to the list.",
        "valueList: The list to add to."
    })]
    [CATegory("Action/Values/Lists")]
    public class AddToList<T, V, D> : CATInstantAction where V : CATValue<T> where D : CATValue<List<T>>
    {
        public V value;
        public D valueList;
        // When this resolves to true, duplicates are found with List.Contains, which compares
        // using the element type's default equality.
        public BoolValue ensureUnique;

        protected override void DoAction(CATContext context)
        {
            List<T> listValue = valueList.GetValue(context);

            if (listValue == null)
            {
                listValue = new List<T>();
                // Storing the new list back means later reads of valueList return the same
                // instance that this action then adds to.
                valueList.SetValue(context, listValue);
            }

            if (ensureUnique.GetValue(context) && listValue.Contains(value.GetValue(context)))
            {
                return;
            }

            listValue.Add(value.GetValue(context));
            // Reached only after an item was added; the early return for a duplicate skips it, so
            // no change is signalled in that case.
            valueList.MarkChanged(context);
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();

            results.AddRange(ValidateField("value", value));

            if (value != null)
            {
                // Warns only when value has no reference target and its literal is null or a
                // reference type; a value-type literal always counts as something to add.
                if (value.referenceTarget.type == CATargetType.None && (value.value == null || !value.value.GetType().IsValueType))
                    results.Add(ValidationResult.Warning(this, "value", "No target is specified, so nothing will happen."));
            }

            return results;
        }
    }
}
