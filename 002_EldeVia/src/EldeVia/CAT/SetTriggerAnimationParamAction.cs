/*
 * Fires an Animator trigger on every targeted object whose Animator has the named parameter. It is
 * an instant action and keeps no state between runs, so unlike the bool, float and integer
 * versions it records and restores nothing.
 */
using UnityEngine;
using EldeVia.CAT.Extensions;
using System.Collections.Generic;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
    /// <summary>Sets a trigger on the specified parameter of targeted Animator(s).</summary>
    [CATegory("Action/Animation"), CATDescription("Sets a trigger on a specified parameter on the targeted Animatior(s).",
        "target: The object(s) to access the trigger parameter of. Requires an Animator component.",
        "parameterName: The name of the boolean parameter on the target you want to change."),
    ]
    public class SetTriggerAnimationParamAction : CATInstantAction
    {
        [Tooltip("Sets boolean value to a specified paramter on the targeted Animatior(s)")]
        public CATarget target;
        [Tooltip("The name of the boolean parameter on the target you want to change.")]
        public StringValue parameterName;

        protected override void DoAction(CATContext context)
        {
            // The parameter name is resolved once before iterating, so every target receives the
            // same name.
            string cachedParameterName = parameterName.GetValue(context);
            target.WithTargets(context, (GameObject obj) => {
                var animator = obj.GetComponent<Animator>();
                // Targets with no Animator, or whose Animator lacks the parameter, are skipped
                // without any message.
                if (animator != null && animator.HasParameter(cachedParameterName))
                {
                    // SetTrigger takes no value. Unity clears the trigger when a transition
                    // consumes it.
                    animator.SetTrigger(cachedParameterName);
                }
            });
        }

        public override List<ValidationResult> Validate()
        {
            var results = base.Validate();
            results.AddRange(ValidateField("target"));
            results.AddRange(ValidateField("parameterName"));
            // The blank-name check applies only to a literal value. A name supplied by reference
            // is not inspected.
            if (target != null && target.type == CATargetType.None) results.Add(ValidationResult.Warning(this, "target", "No target is specified, nothing will happen."));
            if (parameterName != null && !parameterName.IsReference && string.IsNullOrEmpty(parameterName.value)) results.Add(ValidationResult.Warning(this, "parameterName", "This value is blank, which is probably not what you want."));

            return results;
        }
    }
}
