/*
 * Writes an integer parameter on each targeted Animator. When revertOnStop is set, it records the
 * previous integers so that Stop can write them back. Run collects matching Animators and their
 * old values into two parallel lists and then sets the new value. Stop iterates the lists by index
 * when reverting. If revertOnStop is off, Run calls Stop at its end, so the action finishes
 * immediately.
 */
using UnityEngine;
using EldeVia.CAT.Extensions;
using System.Collections.Generic;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
    /// <summary>Sets an integer value on the specified parameter of targeted Animator(s).</summary>
    [CATegory("Action/Animation"), CATDescription("Sets a float value to a specified parameter on the targeted Animatior(s).",
        "target: The object(s) to access the float parameter of. Requires an Animator component.",
        "parameterName: The name of the float parameter on the target you want to change.",
        "value: The new float value to set to the parameter.",
        "revertOnStop: When this Action stops, should the previous value of the parameter be reset?"),
    ]
    public class SetIntegerAnimationParamAction : CATAction
    {
        [Tooltip("The object(s) to access the float parameter of. Requires an Animator component.")]
        public CATarget target;
        [Tooltip("The name of the float parameter on the target you want to change.")]
        public StringValue parameterName;
        [Tooltip("The new float value to set to the parameter.")]
        public IntegerValue value;
        [Tooltip("When this Action stops, should the previous value of the parameter be reset?")]
        public bool revertOnStop;

        /// <summary>
        /// Entry i is the integer that originalTargets[i] held before Run changed it. Both lists
        /// always grow together.
        /// </summary>
        List<int> originalValues;
        List<Animator> originalTargets;
        /// <summary>
        /// Stop has no context to resolve the name again, so Run stores it here.
        /// </summary>
        string cachedParameterName;

        /// <summary>
        /// Both properties derive from revertOnStop, so changing that flag switches the action
        /// between continuous and instant.
        /// </summary>
        public override bool IsContinuous { get { return this.revertOnStop; } }
        public override bool IsInstant { get { return !this.revertOnStop; } }

        public override Deferred Run(CATContext context)
        {
            // A repeated Run during an active run only calls the base and keeps the originals
            // already captured.
            if (IsRunning) return base.Run(context);
            var def = base.Run(context);

            originalValues = new List<int>();
            originalTargets = new List<Animator>();
            cachedParameterName = parameterName.GetValue(context);
            target.WithTargets(context, (GameObject obj) => {
                var animator = obj.GetComponent<Animator>();
                // Only Animators that report this parameter are touched and recorded. Other
                // objects are ignored.
                if (animator != null && animator.HasParameter(cachedParameterName))
                {
                    originalTargets.Add(animator);
                    originalValues.Add(animator.GetInteger(cachedParameterName));
                    // The integer is resolved once per matching target, after that target's old
                    // value is saved.
                    animator.SetInteger(cachedParameterName, value.GetValue(context));
                }
            });

            // Without revert, the action is stopped here, and the new integers remain.
            if (!revertOnStop) Stop();
            return def;
        }

        public override bool Stop()
        {
            // Returns false and restores nothing if the action is not running.
            if (!IsRunning) return false;

            if (revertOnStop)
            {
                for (var i = 0; i < originalTargets.Count; i++)
                {
                    originalTargets[i].SetInteger(cachedParameterName, originalValues[i]);
                }
            }
            return base.Stop();
        }

        public override List<ValidationResult> Validate()
        {
            var results = base.Validate();
            results.AddRange(ValidateField("target"));
            results.AddRange(ValidateField("parameterName"));
            results.AddRange(ValidateField("value"));
            // Both checks only warn: a None target, or a blank literal parameter name. A
            // referenced name is not checked.
            if (target != null && target.type == CATargetType.None) results.Add(ValidationResult.Warning(this, "target", "No target is specified, nothing will happen."));
            if (parameterName != null && !parameterName.IsReference && string.IsNullOrEmpty(parameterName.value)) results.Add(ValidationResult.Warning(this, "parameterName", "This value is blank, which is probably not what you want."));

            return results;
        }
    }
}
