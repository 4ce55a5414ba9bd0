/*
 * Pauses or resumes each targeted particle system and can return each one to its earlier paused
 * state. DoAction records every matched system and whether it was paused, in two lists indexed
 * together. Revert replays those flags, and Cleanup clears both lists.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using EldeVia.CAT.Values;

namespace EldeVia.CAT
{

    [Serializable]
    [CATDescription(
        "Pauses or unpauses the targeted particle system.",
        "target: the particle system to pause or unpause.",
        "pause: whether to pause or unpause."
    )]
    [CATegory("Action/Particle System")]
    public class PauseParticleSystemAction : CATRevertOnStopAction
    {
        [Tooltip("The particle system to pause or unpause.")]
        public CATarget target;

        [Tooltip("Whether to pause or unpause.")]
        public BoolValue pause;


        // ACTION STATE
        private List<ParticleSystem> systems;
        /// <summary>
        /// originalValues[i] is the isPaused value that systems[i] had before DoAction.
        /// </summary>
        private List<bool> originalValues;


        protected override void DoAction(CATContext context)
        {
            systems = new List<ParticleSystem>();
            originalValues = new List<bool>();

            // Resolved once, so all targets get the same choice.
            bool paus = pause.GetValue(context);

            target.WithTargets(context, delegate (GameObject obj) {
                ParticleSystem system = obj.GetComponent<ParticleSystem>();

                if (system != null)
                {
                    systems.Add(system);
                    originalValues.Add(system.isPaused);

                    // When the value is false, Play is called. Play resumes a paused system and
                    // also starts one that was stopped.
                    if (paus)
                    {
                        system.Pause();
                    }
                    else
                    {
                        system.Play();
                    }
                }
            });
        }

        /// <summary>
        /// A system that was paused is paused again. Any other system, whether it was playing or
        /// stopped, is given Play. For example, a system found paused and then resumed goes back to
        /// paused.
        /// </summary>
        protected override void Revert()
        {
            for (int i = 0; i < systems.Count; i++)
            {
                if (originalValues[i])
                {
                    systems[i].Pause();
                }
                else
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

            results.AddRange(ValidateField("target"));
            // Besides the per-field checks, a None target is flagged.
            results.AddRange(ValidateField("pause"));

            if (target.type == CATargetType.None)
            {
                results.Add(ValidationResult.Warning(this, "target", "Target is set to None and therefore this action won't do anything."));
            }

            return results;
        }
    }
}
