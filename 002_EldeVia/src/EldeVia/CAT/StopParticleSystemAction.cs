/*
 * Stops each targeted particle system that is currently playing and can restart those same systems
 * later. DoAction records every matched system and whether it was playing. Revert plays only the
 * systems that were playing before, and Cleanup drops the two lists.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace EldeVia.CAT
{

    [Serializable]
    [CATDescription(
        "Stops the targeted particle system.",
        "target: the particle system to stop."
    )]
    [CATegory("Action/Particle System")]
    public class StopParticleSystemAction : CATRevertOnStopAction
    {
        [Tooltip("The particle system to stop.")]
        public CATarget target;


        // ACTION STATE
        private List<ParticleSystem> systems;
        /// <summary>
        /// originalValues[i] is the isPlaying value that systems[i] had before DoAction.
        /// </summary>
        private List<bool> originalValues;


        protected override void DoAction(CATContext context)
        {
            systems = new List<ParticleSystem>();
            originalValues = new List<bool>();

            target.WithTargets(context, (GameObject obj) => {
                ParticleSystem system = obj.GetComponent<ParticleSystem>();

                if (system != null)
                {
                    systems.Add(system);
                    originalValues.Add(system.isPlaying);

                    // Systems that are not playing are left untouched, so a paused or stopped
                    // system keeps its state.
                    if (system.isPlaying)
                    {
                        system.Stop();
                    }
                }
            });
        }

        protected override void Revert()
        {
            for (int i = 0; i < systems.Count; i++)
            {
                // Only systems this action actually stopped are played again. Ones that were
                // already idle stay idle.
                if (originalValues[i])
                {
                    systems[i].Play();
                }
            }
        }

        protected override void Cleanup()
        {
            systems = null;
            originalValues = null;
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();

            // Only the target field is validated, and a None target is flagged as a warning.
            results.AddRange(ValidateField("target"));

            if (target.type == CATargetType.None)
            {
                results.Add(ValidationResult.Warning(this, "target", "Target is set to None and therefore this action won't do anything."));
            }

            return results;
        }
    }
}
