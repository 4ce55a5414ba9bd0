/*
 * Advances the simulation of each targeted particle system by a given time in one instant step.
 * The time is resolved once and applied to every matched system.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using EldeVia.CAT.Values;

namespace EldeVia.CAT
{

    [Serializable]
    [CATDescription(
        "Advance the simulation of a particle system by some time.",
        "target: the particle system to simulate.",
        "time: the number of seconds to simulate."
    )]
    [CATegory("Action/Particle System")]
    public class SimulateParticleSystemAction : CATInstantAction
    {
        [Tooltip("The particle system to simulate.")]
        public CATarget target;

        [Tooltip("The number of seconds to simulate.")]
        public FloatValue time;

        protected override void DoAction(CATContext context)
        {
            // Resolved before the loop, so all targets are simulated by the same amount.
            float tm = time.GetValue(context);

            target.WithTargets(context, delegate (GameObject obj) {
                ParticleSystem system = obj.GetComponent<ParticleSystem>();

                if (system != null)
                {
                    // Simulate is called with only the time argument, so every other parameter
                    // keeps its default.
                    system.Simulate(tm);
                }
            });
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();

            results.AddRange(ValidateField("target"));
            results.AddRange(ValidateField("time"));

            if (target.type == CATargetType.None)
            {
                results.Add(ValidationResult.Warning(this, "target", "Target is set to None and therefore this action won't do anything."));
            }

            // A referenced time is not checked, since only the run-time context knows it. A
            // literal value of 0 or less earns the warning.
            if (!time.IsReference && time.value <= 0)
            {
                results.Add(ValidationResult.Warning(this, "time", "Time must be greater than 0 for this to do anything."));
            }

            return results;
        }
    }
}
