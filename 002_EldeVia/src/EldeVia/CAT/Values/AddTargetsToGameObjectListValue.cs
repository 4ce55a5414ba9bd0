/*
 * Appends the current targets to a GameObject list value, optionally skipping ones already
 * present, then marks the list value changed. A list that resolves to null is reported as an error
 * and left alone.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace EldeVia.CAT.Values
{
    [CATegory("Action/Values/Lists")]
    [CATDescription("Adds a value to a list.","target: The value to add to the list.", "valueList: The list to add to.")]
    public class AddTargetsToGameObjectListValue : CATInstantAction
    {
        public CATarget target;
        public GameObjectListValue valueList;
        public BoolValue ensureUnique;

        public AddTargetsToGameObjectListValue()
        {}

        protected override void DoAction(CATContext context)
        {
            var list = valueList.GetValue(context);
            if(list == null)
            {
                Debug.LogError("List was not initialized!", gameObject);
                return;
            }

            // The unique path checks each target against the list as it grows, so repeats within
            // the targets are dropped too: list [A] with targets A, B, A becomes [A, B], while
            // without ensureUnique the same input gives [A, A, B, A].
            if(ensureUnique.GetValue(context))
            {
                var origStore = valueList.GetValue(context);

                target.WithTargets(context, obj =>
                {
                    if(origStore.Contains(obj))
                        return;

                    origStore.Add(obj);
                });
            }
            else
                list.AddRange(target.GetTargets(context));
            // MarkChanged runs on both paths, after the list has been edited in place.
            valueList.MarkChanged(context);
        }

        public override List<ValidationResult> Validate()
        {
            var ret = base.Validate();
            // Only target goes through field validation; valueList and ensureUnique are not
            // checked.
            ret.AddRange(ValidateField("target"));

            if (target != null && target.type == CATargetType.None)
                ret.Add(ValidationResult.Warning(this, nameof(target), "No target is specified, so nothing will happen."));
            return ret;
        }
    }
}
