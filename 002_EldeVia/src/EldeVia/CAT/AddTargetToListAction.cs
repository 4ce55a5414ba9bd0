/*
 * Appends each object resolved from the target to a GameObject list value, then marks the list as
 * changed. If the value yields null, an empty list is created and stored first. Validation reports
 * field problems and adds warnings when the list is not a reference or the target type is None.
 */
using System.Collections.Generic;
using EldeVia.CAT.Values;
using UnityEngine;
using UnityEngine.Serialization;

namespace EldeVia.CAT
{
    [CATegory("Action/Target Management")]
    [CATDescription("Adds the targeted GameObject to a list.",
        "list: The list the GameObject will be added to",
        "target: The GameObject to add to the list.",
        "allowDuplicates: Should a GameObject have the ability to be added to the list more than once?")]
    
    public class AddTargetToListAction : CATInstantAction
    {
        [Tooltip("The GameObject to add to the list.")]
        public CATarget target;

        [Tooltip("The list the GameObject will be added to")]
        public GameObjectListValue list = new GameObjectListValue(CATargetType.Owner);

        [Tooltip("Should a GameObject have the ability to be added to the list more than once?")]
        public bool allowDuplicates = true;
        
        protected override void DoAction(CATContext context)
        {
            // A null list is replaced with a new one and written back before any target is added,
            // so the additions go into the list the value now holds.
            List<GameObject> lst = list.GetValue(context);
            if(lst == null)
            {
                lst = new List<GameObject>();
                list.SetValue(context, lst);
            }    
            target.WithTargets(context, obj =>
            {
                // With allowDuplicates false, Contains is checked against the list as it grows, so
                // a target yielded twice in one run is added once.
                if (allowDuplicates || !lst.Contains(obj))
                {
                    lst.Add(obj);
                }
            });
            // Called once after all targets have been visited, even when nothing was added.
            list.MarkChanged(context);
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();

            // A null list returns only the base results and skips every field check below.
            if (list == null)
                return results;
            
            results.AddRange(ValidateField("list", list));
            results.AddRange(ValidateField("target", target));
            if (!list.IsReference)
            {
                results.Add(ValidationResult.Warning(this, "list", "No list is specified, so nothing will happen."));
            }
            if (target.type == CATargetType.None)
            {
                results.Add(ValidationResult.Warning(this, "target", "No target is specified, so nothing will happen."));
            }
            return results;
        }
    }
}
