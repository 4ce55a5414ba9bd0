/*
 * Empties every targeted particle system of its live particles in one instant step. Targets
 * without a ParticleSystem component are passed over.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace EldeVia.CAT
{

    [Serializable]
    [CATDescription(
        "Clears all particles from the targeted particle system.",
        "target: the particle system to clear."
    )]
    [CATegory("Action/Particle System")]
    public class ClearParticleSystemAction : CATInstantAction
    {
        [Tooltip("The particle system to clear.")]
        public CATarget target;

        /// <summary>
        /// Nothing is recorded about the particles before clearing, so this action holds no state
        /// between runs.
        /// </summary>
        protected override void DoAction(CATContext context)
        {
            target.WithTargets(context, delegate (GameObject obj) {
                ParticleSystem system = obj.GetComponent<ParticleSystem>();
                if (system != null)
                {
                    system.Clear();
                }
            });
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();

            // Only the target field is checked. A None target adds a warning, not an error.
            results.AddRange(ValidateField("target"));
            if (target.type == CATargetType.None)
            {
                results.Add(ValidationResult.Warning(this, "target", "Target is set to None and therefore this action won't do anything."));
            }

            return results;
        }
    }
}
