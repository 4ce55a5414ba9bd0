/*
 * Switches the collision module of each targeted particle system on or off and can restore each
 * one later. DoAction fills two parallel lists with one entry per matched system: the system and
 * its earlier collision flag. Revert walks the lists by index to restore the flags, and Cleanup
 * drops both lists.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using EldeVia.CAT.Values;

namespace EldeVia.CAT
{

    [Serializable]
    [CATDescription(
        "Enables or disables particle colliders in the targeted particle system.",
        "target: the particle system to enable or disable colliders on.",
        "enable: whether to enable or disable colliders."
    )]
    [CATegory("Action/Particle System")]
    public class EnableParticleCollidersAction : CATRevertOnStopAction
    {
        [Tooltip("The particle system to enable or disable colliders on.")]
        public CATarget target;

        [Tooltip("Whether to enable or disable colliders.")]
        public BoolValue enable;


        // ACTION STATE
        private List<ParticleSystem> systems;
        /// <summary>
        /// originalValues[i] is the collision flag that systems[i] had before DoAction. Both lists
        /// are appended together so their indexes stay matched.
        /// </summary>
        private List<bool> originalValues;


        protected override void DoAction(CATContext context)
        {
            systems = new List<ParticleSystem>();
            originalValues = new List<bool>();

            // Resolved once, so every target gets the same setting.
            bool en = enable.GetValue(context);

            target.WithTargets(context, delegate (GameObject obj) {
                ParticleSystem system = obj.GetComponent<ParticleSystem>();

                if (system != null)
                {
                    systems.Add(system);

                    // Unity's particle modules are struct handles onto their system, so setting
                    // enabled on this local copy changes the system itself.
                    var collision = system.collision;
                    originalValues.Add(collision.enabled);

                    collision.enabled = en;
                }
            });
        }

        /// <summary>
        /// Writes back each recorded flag. For example, a system found disabled and then enabled by
        /// DoAction ends up disabled again.
        /// </summary>
        protected override void Revert()
        {
            for (int i = 0; i < systems.Count; i++)
            {
                var collision = systems[i].collision;
                collision.enabled = originalValues[i];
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

            // Besides the per-field checks, a None target is flagged as a warning.
            results.AddRange(ValidateField("target"));
            results.AddRange(ValidateField("enable"));

            if (target.type == CATargetType.None)
            {
                results.Add(ValidationResult.Warning(this, "target", "Target is set to None and therefore this action won't do anything."));
            }

            return results;
        }
    }
}
