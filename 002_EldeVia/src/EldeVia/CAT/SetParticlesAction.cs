/*
 * Replaces the particles of each targeted particle system with the contents of a particle list
 * value. Targets without a ParticleSystem component are skipped.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using EldeVia.CAT.Values;

namespace EldeVia.CAT
{

    [Serializable]
    [CATDescription(
        "Set the particles from a list.",
        "target: the particle system set.",
        "particles: the list to retrieve the particles from."
    )]
    [CATegory("Action/Particle System")]
    public class SetParticlesAction : CATInstantAction
    {
        [Tooltip("The particle system to set.")]
        public CATarget target;

        [Tooltip("The particle list to set from.")]
        public ParticleListValue particles;

        protected override void DoAction(CATContext context)
        {
            // The list is resolved once and shared by all targets.
            var particlesVal = particles.GetValue(context);

            target.WithTargets(context, delegate (GameObject obj) {
                ParticleSystem system = obj.GetComponent<ParticleSystem>();

                if (system != null)
                {
                    // ToArray makes a fresh array for each target, and the size passed is the
                    // whole list count. Each system therefore ends up holding all listed
                    // particles. For example, a list of 10 leaves each system with those 10
                    // particles.
                    system.SetParticles(particlesVal.ToArray(), particlesVal.Count);
                }
            });
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();

            results.AddRange(ValidateField("target"));
            // Besides the field checks, a None target is flagged as a warning.
            results.AddRange(ValidateField("particles"));

            if (target.type == CATargetType.None)
            {
                results.Add(ValidationResult.Warning(this, "target", "Target is set to None and therefore this action won't do anything."));
            }

            return results;
        }
    }
}
