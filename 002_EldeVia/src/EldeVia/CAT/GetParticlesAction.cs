/*
 * Copies the live particles of targeted particle systems into a list and writes that list into a
 * context value. Targets without a ParticleSystem component are skipped.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using EldeVia.CAT.Values;

namespace EldeVia.CAT
{

    [Serializable]
    [CATDescription(
        "Store the particles in a list.",
        "target: the particle system.",
        "storeIn: the list to store the particles in."
    )]
    [CATegory("Action/Particle System")]
    public class GetParticlesAction : CATInstantAction
    {
        [Tooltip("The particle system.")]
        public CATarget target;

        [Tooltip("The list to store the particles in.")]
        public ValueReference storeIn;

        protected override void DoAction(CATContext context)
        {
            target.WithTargets(context, delegate (GameObject obj) {
                ParticleSystem system = obj.GetComponent<ParticleSystem>();

                if (system != null)
                {
                    // The array is sized to particleCount at this moment so GetParticles fills it
                    // exactly. A system with no live particles produces an empty list.
                    var particles = new ParticleSystem.Particle[system.particleCount];
                    system.GetParticles(particles);
                    // storeIn is written once for each matched system, so with several targets it
                    // ends up holding the particles of the last one visited.
                    storeIn.SetValue(context, new List<ParticleSystem.Particle>(particles));
                }
            });
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();

            results.AddRange(ValidateField("target"));
            results.AddRange(ValidateField("storeIn"));

            if (target.type == CATargetType.None)
            {
                results.Add(ValidationResult.Warning(this, "target", "Target is set to None and therefore this action won't do anything."));
            }

            // This checks the list's own target, not the action's. A None there leaves the action
            // nowhere to store its result.
            if (storeIn.target.type == CATargetType.None)
            {
                results.Add(ValidationResult.Warning(this, "target", "List is set to None therefore this action won't do anything."));
            }

            return results;
        }
    }
}
