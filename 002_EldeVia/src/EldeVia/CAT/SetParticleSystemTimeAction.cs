/*
 * Sets the playback time of each targeted particle system to one value and can restore each
 * system's earlier time. DoAction stores every matched system with its time before the change, in
 * two lists that share indexes. Revert writes those times back, and Cleanup releases the lists.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using EldeVia.CAT.Values;

namespace EldeVia.CAT
{

    [Serializable]
    [CATDescription(
        "Sets the elapsed time on a particle system.",
        "target: the particle system to set the time on.",
        "time: the time to set."
    )]
    [CATegory("Action/Particle System")]
    public class SetParticleSystemTimeAction : CATRevertOnStopAction
    {
        [Tooltip("The particle system to set the time on.")]
        public CATarget target;

        [Tooltip("The amount of elapsed time.")]
        public FloatValue time;


        // ACTION STATE
        private List<ParticleSystem> systems;
        /// <summary>
        /// originalValues[i] holds the time that systems[i] had just before it was overwritten.
        /// </summary>
        private List<float> originalValues;


        protected override void DoAction(CATContext context)
        {
            // Resolved once before the loop, so every target gets the same time.
            float tm = time.GetValue(context);

            systems = new List<ParticleSystem>();
            originalValues = new List<float>();

            target.WithTargets(context, delegate (GameObject obj) {
                ParticleSystem system = obj.GetComponent<ParticleSystem>();

                if (system != null)
                {
                    systems.Add(system);
                    // The earlier time is kept per system. For example, a system at 2.5 s that is
                    // set to 0 returns to 2.5 s on revert.
                    originalValues.Add(system.time);

                    system.time = tm;
                }
            });
        }

        /// <summary>
        /// Restores each recorded time by index.
        /// </summary>
        protected override void Revert()
        {
            for (int i = 0; i < systems.Count; i++)
            {
                systems[i].time = originalValues[i];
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

            results.AddRange(ValidateField("target"));
            // A None target earns a warning in addition to the field checks.
            results.AddRange(ValidateField("time"));

            if (target.type == CATargetType.None)
            {
                results.Add(ValidationResult.Warning(this, "target", "Target is set to None and therefore this action won't do anything."));
            }

            return results;
        }
    }
}
