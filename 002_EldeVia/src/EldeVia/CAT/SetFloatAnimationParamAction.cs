/*
 * Writes a float parameter on each targeted Animator and, if revertOnStop is set, keeps it in
 * place until Stop puts back the recorded old values. Run fills two index-aligned lists, one of
 * Animators and one of their prior floats, before each write. Stop replays those lists in order.
 * With revertOnStop off, Run stops the action itself, and the new values stay.
 */
using UnityEngine;
using EldeVia.CAT.Extensions;
using System.Collections.Generic;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
    /// <summary>Sets a float value on the specified parameter of targeted Animator(s).</summary>
    [CATegory("Action/Animation"), CATDescription("Sets a float value to a specified parameter on the targeted Animatior(s).",
        "target: The object(s) to access the float parameter of. Requires an Animator component.",
        "parameterName: The name of the float parameter on the target you want to change.",
        "value: The new float value to set to the parameter.",
        "revertOnStop: When this Action stops, should the previous value of the parameter be reset?"),
    ]
    public class SetFloatAnimationParamAction : CATAction
    {
        [Tooltip("The object(s) to access the float parameter of. Requires an Animator component.")]
        public CATarget target;
        [Tooltip("The name of the float parameter on the target you want to change.")]
        public StringValue parameterName;
        [Tooltip("The new float value to set to the parameter.")]
        public FloatValue value;
        [Tooltip("When this Action stops, should the previous value of the parameter be reset?")]
        public bool revertOnStop;

        /// <summary>
        /// Aligned by index with originalTargets. If "Speed" was 0 and is set to 5, this list holds
        /// 0 and Stop writes 0 back.
        /// </summary>
        List<float> originalValues;
        List<Animator> originalTargets;
        /// <summary>
        /// Holds the name resolved during Run so that Stop, which has no context, restores the same
        /// parameter.
        /// </summary>
        string cachedParameterName;

        /// <summary>
        /// The action counts as continuous only while reverting is requested. Otherwise it is
        /// instant.
        /// </summary>
        public override bool IsContinuous { get { return this.revertOnStop; } }
        public override bool IsInstant { get { return !this.revertOnStop; } }

        public override Deferred Run(CATContext context)
        {
            // When already running, only the base Run is called. No new capture replaces the
            // originals from the first run.
            if (IsRunning) return base.Run(context);
            var def = base.Run(context);

            originalValues = new List<float>();
            originalTargets = new List<Animator>();
            cachedParameterName = parameterName.GetValue(context);
            target.WithTargets(context, (GameObject obj) => {
                var animator = obj.GetComponent<Animator>();
                // Targets with no Animator, or without a parameter by this name, are left out of
                // both lists.
                if (animator != null && animator.HasParameter(cachedParameterName))
                {
                    originalTargets.Add(animator);
                    originalValues.Add(animator.GetFloat(cachedParameterName));
                    // The value is resolved from the context separately for each target.
                    animator.SetFloat(cachedParameterName, value.GetValue(context));
                }
            });

            // Ends the action immediately when no revert is wanted. Stop then skips the restore
            // loop.
            if (!revertOnStop) Stop();
            return def;
        }

        public override bool Stop()
        {
            // When the action is not running there is nothing to restore, and false is returned.
            if (!IsRunning) return false;

            if (revertOnStop)
            {
                for (var i = 0; i < originalTargets.Count; i++)
                {
                    originalTargets[i].SetFloat(cachedParameterName, originalValues[i]);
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
            // A target of type None and a literal empty name each add a warning. A referenced name
            // is not inspected.
            if (target != null && target.type == CATargetType.None) results.Add(ValidationResult.Warning(this, "target", "No target is specified, nothing will happen."));
            if (parameterName != null && !parameterName.IsReference && string.IsNullOrEmpty(parameterName.value)) results.Add(ValidationResult.Warning(this, "parameterName", "This value is blank, which is probably not what you want."));

            return results;
        }
    }
}
