/*
 * Turns on the trigger module of each ParticleSystem among the target objects and reports
 * particles that cross its trigger colliders. StartListening sets the module to call back on enter
 * and exit, or on inside and outside, depending on triggerType. It also subscribes OnTrigger to a
 * ParticleListener on each system's object. OnTrigger queries every recorded system for the
 * matching pair of event types, stores the particles through storeIn, and fires true for enter or
 * inside and false for exit or outside, naming that system's object. StopListening sets all four
 * overlap actions back to Ignore and releases the subscriptions.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
	[CATegory("Trigger/Particle System")]
	[CATDescription("Triggers when a particle enters a trigger.",
	                "target: the particle system to check.",
	                "triggerType: whether to check enter/exit or inside/outside.",
	                "storeIn: Value to store the affected particles in.")]
    public class ParticleTrigger : CATrigger
    {
        [Tooltip("The particle system to check.")]
        public CATarget target;
        [Tooltip("Whether to check enter/exit or inside/outside.")]
        public ParticleTriggerType triggerType;
        [Tooltip("Value to store the affected particles in.")]
        public ValueReference storeIn;
        private CATContext cachedContext;
        /// <summary>
        /// Systems configured at start; OnTrigger queries each of them and StopListening resets
        /// each.
        /// </summary>
        private List<ParticleSystem> systems;
        private List<EventSubscription> subscriptions;
        

        public override CATriggerType TriggerType
        {
            get
            {
                return CATriggerType.TargetedTrigger;
            }
        }

        public override Deferred StartListening(CATContext context, TriggerCallback callback)
        {
            if (IsListening)
            {
                return base.StartListening(context, callback);
            }
            var ret = base.StartListening(context, callback);

            cachedContext = context;
            systems = new List<ParticleSystem>();
            subscriptions = new List<EventSubscription>();
            target.WithTargets(context, (GameObject obj) =>
            {
                var system = obj.GetComponent<ParticleSystem>();
                if (system != null)
                {
                    systems.Add(system);
                    // The trigger module is a struct handle, and assigning through this copy still
                    // changes the system's settings.
                    var trigger = system.trigger;
                    trigger.enabled = true;
                    // Two of the four actions are set to Callback, the pair that OnTrigger later
                    // reads, and the other two to Ignore.
                    if (triggerType == ParticleTriggerType.enterExit)
                    {
                        trigger.enter = ParticleSystemOverlapAction.Callback;
                        trigger.exit = ParticleSystemOverlapAction.Callback;
                        trigger.inside = ParticleSystemOverlapAction.Ignore;
                        trigger.outside = ParticleSystemOverlapAction.Ignore;
                    }
                    else
                    {
                        trigger.enter = ParticleSystemOverlapAction.Ignore;
                        trigger.exit = ParticleSystemOverlapAction.Ignore;
                        trigger.inside = ParticleSystemOverlapAction.Callback;
                        trigger.outside = ParticleSystemOverlapAction.Callback;
                    }
                    var listener = obj.GetOrAddComponent<ParticleListener>();
                    // Each system's listener delivers OnParticleTrigger events to OnTrigger.
                    subscriptions.Add(listener.Subscribe("OnParticleTrigger", OnTrigger, false));
                }
            });

            return ret;
        }
        /// <summary>
        /// Runs on any subscribed system's event but checks every recorded system, so one call can
        /// fire for several objects. The same tempList is refilled by each query and passed to
        /// storeIn each time.
        /// </summary>
        private void OnTrigger(CATEvent evt)
        {
            var tempList = new List<ParticleSystem.Particle>();
            for (var i = 0; i < systems.Count; i++)
            {
                var sys = systems[i];
                if (triggerType == ParticleTriggerType.enterExit)
                {
                    var particles = sys.GetTriggerParticles(ParticleSystemTriggerEventType.Enter, tempList);
                    if (particles > 0)
                    {
                        storeIn.SetValue(cachedContext, tempList);
                        Fire(true, new List<GameObject>() { sys.gameObject });
                    }
                    // The exit query runs after the enter query, so when one call sees both, the
                    // trigger fires true and then false for the same system.
                    particles = sys.GetTriggerParticles(ParticleSystemTriggerEventType.Exit, tempList);
                    if (particles > 0)
                    {
                        storeIn.SetValue(cachedContext, tempList);
                        Fire(false, new List<GameObject>() { sys.gameObject });
                    }
                }
                else
                {
                    var particles = sys.GetTriggerParticles(ParticleSystemTriggerEventType.Inside, tempList);
                    if (particles > 0)
                    {
                        storeIn.SetValue(cachedContext, tempList);
                        Fire(true, new List<GameObject>() { sys.gameObject });
                    }
                    particles = sys.GetTriggerParticles(ParticleSystemTriggerEventType.Outside, tempList);
                    if (particles > 0)
                    {
                        storeIn.SetValue(cachedContext, tempList);
                        Fire(false, new List<GameObject>() { sys.gameObject });
                    }
                }
            }
        }
        /// <summary>
        /// Setting every action to Ignore stops the callbacks; trigger.enabled stays as it was set
        /// at start.
        /// </summary>
        public override void StopListening()
        {
            for (var i = 0; i < systems.Count; i++)
            {
                var sys = systems[i];
                var trigger = sys.trigger;
                trigger.enter = ParticleSystemOverlapAction.Ignore;
                trigger.exit = ParticleSystemOverlapAction.Ignore;
                trigger.inside = ParticleSystemOverlapAction.Ignore;
                trigger.outside = ParticleSystemOverlapAction.Ignore;
            }
            foreach (var sub in subscriptions)
            {
                sub.Unsubscribe();
            }
            newTargets = null;
            systems = null;
            subscriptions = null;
            base.StopListening();
        }
        /// <summary>
        /// Checks target and storeIn and warns when target is None.
        /// </summary>
        public override List<ValidationResult> Validate()
        {
            var result = base.Validate();
            result.AddRange(ValidateField("target"));
            result.AddRange(ValidateField("storeIn"));

            if (target.type == CATargetType.None)
            {
                result.Add(ValidationResult.Warning(this, "target", "Target is set to None and therefore this action won't do anything."));
            }
            return result;
        }
    }
}
