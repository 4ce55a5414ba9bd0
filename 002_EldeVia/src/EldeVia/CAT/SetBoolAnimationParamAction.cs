/*
 * Sets a bool parameter on the Animator of each targeted object. When revertOnStop is set, the
 * previous values are put back when the action stops. Run records every affected Animator and its
 * prior value in two parallel lists before it writes, and Stop walks those lists by index. Without
 * revertOnStop, Run calls Stop itself, so the action ends at once and nothing is restored.
 */
using UnityEngine;
using EldeVia.CAT.Extensions;
using System.Collections.Generic;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
    /// <summary>Sets a boolean parameter on a specified Animator.</summary>
    [CATegory("Action/Animation"), CATDescription("Sets a boolean value to a specified parameter on the targeted Animatior(s).",
        "target: The object(s) to access the boolean parameter of. Requires an Animator component.",
        "parameterName: The name of the boolean parameter on the target you want to change.",
        "value: The new boolean value to set to the parameter.",
        "revertOnStop: When this Action stops, should the previous value of the parameter be reset?"),
    ]
    public class SetBoolAnimationParamAction : CATAction
    {
        [Tooltip("Sets boolean value to a specified paramter on the targeted Animatior(s)")]
        public CATarget target;
        [Tooltip("The name of the boolean parameter on the target you want to change.")]
        public StringValue parameterName;
        [Tooltip("The new boolean value to set to the parameter.")]
        public BoolValue value;
        [Tooltip("When this Action stops, should the previous value of the parameter be reset?")]
        public bool revertOnStop;

        /// <summary>
        /// Kept parallel to originalTargets: entry i is the value that originalTargets[i] held
        /// before Run wrote to it.
        /// </summary>
        List<bool> originalValues;
        List<Animator> originalTargets;
        /// <summary>
        /// Stop takes no context, so the name resolved in Run is kept here to restore the same
        /// parameter.
        /// </summary>
        string cachedParameterName;

        /// <summary>
        /// revertOnStop decides whether the action stays running until it is stopped or completes
        /// at once.
        /// </summary>
        public override bool IsContinuous { get { return this.revertOnStop; } }
        public override bool IsInstant { get { return !this.revertOnStop; } }

        public override Deferred Run(CATContext context)
        {
            // A second Run while the action is running goes straight to the base and skips the
            // capture. The originals recorded by the first run remain the ones restored.
            if (IsRunning) return base.Run(context);
            var def = base.Run(context);

            originalValues = new List<bool>();
            originalTargets = new List<Animator>();
            cachedParameterName = parameterName.GetValue(context);
            target.WithTargets(context, (GameObject obj) => {
                var animator = obj.GetComponent<Animator>();
                // An object without an Animator, or whose Animator lacks the parameter, is skipped
                // and not recorded.
                if (animator != null && animator.HasParameter(cachedParameterName))
                {
                    originalTargets.Add(animator);
                    originalValues.Add(animator.GetBool(cachedParameterName));
                    // The new value is resolved once for each matching target.
                    animator.SetBool(cachedParameterName, value.GetValue(context));
                }
            });

            // Here revertOnStop is false, so Stop skips the restore loop and only ends the action
            // through base.Stop.
            if (!revertOnStop) Stop();
            return def;
        }

        public override bool Stop()
        {
            // Returns false without restoring anything when the action is not running.
            if (!IsRunning) return false;

            if (revertOnStop)
            {
                for (var i = 0; i < originalTargets.Count; i++)
                {
                    originalTargets[i].SetBool(cachedParameterName, originalValues[i]);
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
            // These are warnings only: a target of type None, or a literal blank parameter name. A
            // name given by reference is not checked for blankness.
            if (target != null && target.type == CATargetType.None) results.Add(ValidationResult.Warning(this, "target", "No target is specified, nothing will happen."));
            if (parameterName != null && !parameterName.IsReference && string.IsNullOrEmpty(parameterName.value)) results.Add(ValidationResult.Warning(this, "parameterName", "This value is blank, which is probably not what you want."));

            return results;
        }
    }
}
