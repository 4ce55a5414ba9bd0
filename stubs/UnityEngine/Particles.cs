// Stand-in for Unity's engine: ParticleSystem; nothing is simulated, play state, time and module settings are kept.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemOverlapAction { Ignore = 0, Callback = 2 }
    public enum ParticleSystemTriggerEventType { Inside = 0, Outside = 1, Enter = 2, Exit = 3 }

    public sealed class ParticleSystem : Component
    {
        [SerializeField] private bool m_CollisionEnabled;
        [SerializeField] private bool m_TriggerEnabled;
        [SerializeField] private ParticleSystemOverlapAction[] m_TriggerActions = new ParticleSystemOverlapAction[4];
        private bool playing;
        private bool paused;

        public struct Particle { }

        public struct CollisionModule
        {
            private readonly ParticleSystem system;
            internal CollisionModule(ParticleSystem system) { this.system = system; }
            public bool enabled { get => system.m_CollisionEnabled; set => system.m_CollisionEnabled = value; }
        }

        public struct TriggerModule
        {
            private readonly ParticleSystem system;
            internal TriggerModule(ParticleSystem system) { this.system = system; }
            public bool enabled { get => system.m_TriggerEnabled; set => system.m_TriggerEnabled = value; }
            public ParticleSystemOverlapAction inside { get => system.m_TriggerActions[0]; set => system.m_TriggerActions[0] = value; }
            public ParticleSystemOverlapAction outside { get => system.m_TriggerActions[1]; set => system.m_TriggerActions[1] = value; }
            public ParticleSystemOverlapAction enter { get => system.m_TriggerActions[2]; set => system.m_TriggerActions[2] = value; }
            public ParticleSystemOverlapAction exit { get => system.m_TriggerActions[3]; set => system.m_TriggerActions[3] = value; }
        }

        public CollisionModule collision => new CollisionModule(this);
        public TriggerModule trigger => new TriggerModule(this);

        public bool isPlaying => playing && !paused;
        public bool isPaused => paused;
        public bool isEmitting => playing && !paused;
        public int particleCount => 0;
        public float time { get; set; }

        /// <summary>
        /// Only this system's flags change. Unity's Play, Stop and Pause also act on child particle
        /// systems by default.
        /// </summary>
        public void Play() { playing = true; paused = false; }
        public void Stop() { playing = false; paused = false; }
        public void Pause() { paused = playing; }
        public void Clear() { }
        public void Emit(int count) { }
        /// <summary>
        /// Here t is added to time and the play state is left as it was. Unity's Simulate, with its
        /// default restart, starts over so time ends at t, and leaves the system paused.
        /// </summary>
        public void Simulate(float t) => time += t;
        public bool IsAlive() => playing;
        public int GetParticles(Particle[] particles) => 0;
        public void SetParticles(Particle[] particles, int size) { }
        public int GetTriggerParticles(ParticleSystemTriggerEventType type, List<Particle> particles) => 0;
    }
}
