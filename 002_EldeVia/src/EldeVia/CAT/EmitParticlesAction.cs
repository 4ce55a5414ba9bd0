/*
 * Makes each targeted particle system emit a set number of particles at once. Targets lacking a
 * ParticleSystem component are ignored.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using EldeVia.CAT.Values;

namespace EldeVia.CAT
{

    [Serializable]
    [CATDescription(
        "Immediately causes the targeted particle system to emit count particles.",
        "target: the particle system to emit from.",
        "count: the number of particles to emit."
    )]
    [CATegory("Action/Particle System")]
    public class EmitParticlesAction : CATInstantAction
    {
        [Tooltip("The particle system to emit from.")]
        public CATarget target;

        [Tooltip("The number of particles to emit.")]
        public IntegerValue count;

        protected override void DoAction(CATContext context)
        {
            // The count is resolved once before the loop, so every targeted system emits the same
            // number. For example, a count of 5 with two targeted systems adds 5 particles to
            // each.
            int cnt = count.GetValue(context);

            target.WithTargets(context, delegate (GameObject obj) {
                ParticleSystem system = obj.GetComponent<ParticleSystem>();
                if (system != null)
                {
                    system.Emit(cnt);
                }
            });
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();

            results.AddRange(ValidateField("target"));
            results.AddRange(ValidateField("count"));

            if (target.type == CATargetType.None)
            {
                results.Add(ValidationResult.Warning(this, "target", "Target is set to None and therefore this action won't do anything."));
            }

            // Referenced counts are not checked here, since only the run-time context knows them.
            // A literal 0 or a negative value earns the warning.
            if (!count.IsReference && count.value <= 0)
            {
                results.Add(ValidationResult.Warning(this, "count", "Count must be greater than 0 for this to do anything."));
            }

            return results;
        }
    }
}
