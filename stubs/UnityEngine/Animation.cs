// Stand-in for Unity's engine: animation types; Animator only keeps its parameter values, AnimationCurve and Gradient evaluate.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

    public class AnimatorControllerParameter
    {
        public string name { get; set; } = "";
        public AnimatorControllerParameterType type { get; set; }
        public float defaultFloat { get; set; }
        public int defaultInt { get; set; }
        public bool defaultBool { get; set; }
    }

    public class AnimationClip : Object { }

    public struct AnimatorClipInfo
    {
        public AnimationClip clip { get; set; }
    }

    public class Animator : Behaviour
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        /// <summary>
        /// Assigned directly in this stub, while Unity's Animator.parameters is read-only and
        /// filled from the controller.
        /// </summary>
        public AnimatorControllerParameter[] parameters { get; set; } = new AnimatorControllerParameter[0];
        public int parameterCount => parameters.Length;

        public AnimatorControllerParameter GetParameter(int index) => parameters[index];

        /// <summary>
        /// Gives an empty array for every layer here, while Unity's Animator reports the clips
        /// playing on that layer.
        /// </summary>
        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex) => new AnimatorClipInfo[0];

        private T Get<T>(string name) => values.TryGetValue(name, out var v) && v is T t ? t : default;

        public void SetBool(string name, bool value) => values[name] = value;
        public void SetFloat(string name, float value) => values[name] = value;
        public void SetInteger(string name, int value) => values[name] = value;
        /// <summary>
        /// Stored as true and never reset here, while Unity clears a trigger once a transition uses
        /// it.
        /// </summary>
        public void SetTrigger(string name) => values[name] = true;
        public bool GetBool(string name) => Get<bool>(name);
        public float GetFloat(string name) => Get<float>(name);
        public int GetInteger(string name) => Get<int>(name);
    }

    [Serializable]
    internal struct Keyframe
    {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }
    }

    [Serializable]
    public class AnimationCurve
    {
        [SerializeField] private Keyframe[] m_Keys;

        internal AnimationCurve(params Keyframe[] keys) { m_Keys = keys ?? new Keyframe[0]; }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            float slope = timeEnd == timeStart ? 0 : (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0, slope), new Keyframe(timeEnd, valueEnd, slope, 0));
        }

        public float Evaluate(float time)
        {
            var k = m_Keys;
            if (k == null || k.Length == 0) return 0;
            if (time <= k[0].time) return k[0].value;
            if (time >= k[k.Length - 1].time) return k[k.Length - 1].value;
            int i = 0;
            while (time > k[i + 1].time) i++;
            Keyframe a = k[i], b = k[i + 1];
            float dt = b.time - a.time;
            float t = (time - a.time) / dt, t2 = t * t, t3 = t2 * t;
            return (2 * t3 - 3 * t2 + 1) * a.value + (t3 - 2 * t2 + t) * dt * a.outTangent
                 + (-2 * t3 + 3 * t2) * b.value + (t3 - t2) * dt * b.inTangent;
        }
    }

    [Serializable]
    internal struct GradientColorKey
    {
        public Color color;
        public float time;
    }

    [Serializable]
    public class Gradient
    {
        [SerializeField] private GradientColorKey[] m_Keys =
        {
            new GradientColorKey { color = Color.white, time = 0 },
            new GradientColorKey { color = Color.white, time = 1 },
        };

        /// <summary>
        /// Blends the color keys only, with alpha taken from their colors; Unity's Gradient also
        /// has separate alpha keys that it blends.
        /// </summary>
        public Color Evaluate(float time)
        {
            var k = m_Keys;
            if (k == null || k.Length == 0) return Color.white;
            if (time <= k[0].time) return k[0].color;
            for (int i = 0; i + 1 < k.Length; i++)
                if (time <= k[i + 1].time)
                    return Color.Lerp(k[i].color, k[i + 1].color, (time - k[i].time) / Math.Max(k[i + 1].time - k[i].time, 1e-6f));
            return k[k.Length - 1].color;
        }
    }
}
