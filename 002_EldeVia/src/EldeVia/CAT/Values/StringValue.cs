/*
 * Defines serializable typed value wrappers over CATValue and CATListValue for strings, input
 * enums, Unity assets, math types, lists and a few others. StringValue overrides GetValue to
 * resolve text from the global holder, the local scope, its own literal, a data binding, or the
 * first target's ValueHolder, in that order. It converts a non-null stored value with ToString and
 * turns a stored null into an empty string. LocalizedValue follows the same path but passes
 * literal and holder-held results through a localization service obtained from Conductor. Most
 * list wrappers override InitializeValue to supply an empty list when lazy initialization runs.
 */
using UnityEngine;
using System.Collections.Generic;

namespace EldeVia.CAT.Values
{
    /// <summary>
    /// Serializable so Unity can store instances inside component fields.
    /// </summary>
    [System.Serializable]
    public class StringValue : CATValue<string>
    {
        public StringValue() { }
        public StringValue(string val)
            : base(val) { }

        public StringValue(CATargetType targetType)
            : base(targetType) { }

        public override string GetValue(CATContext context)
        {
            //Get from globals
            if (referenceTarget.type == CATargetType.Global)
            {
                // An existing global is returned as text; a stored null becomes an empty string
                // rather than null.
                if (ValueHolder.Globals.ContainsKey(referenceName))
                {
                    if (ValueHolder.Globals[referenceName].GetGenericValue(context) == null)
                        return string.Empty;
                    return ValueHolder.Globals[referenceName].GetGenericValue(context).ToString();
                }
                else
                {
                    // A missing global logs a warning and falls back to the literal, initializing
                    // it first when it is null.
                    Debug.LogWarning("Failed finding gobal variable " + referenceName);
                    if (value == null)
                    {
                        InitializeValue();
                    }
                    return value;
                }
            }

            //Get from local
            if (referenceTarget.type == CATargetType.Local)
            {
                // A missing local name has no fallback here; execution continues past the None
                // check to the target-object lookup, because a Local type is not None.
                if (context.scope.ContainsKey(referenceName))
                {
                    if (context.scope[referenceName].GetGenericValue(context) == null)
                        return string.Empty;
                    return context.scope[referenceName].GetGenericValue(context).ToString();
                }
            }

            //Get from direct reference
            if (referenceTarget.type == CATargetType.None)
            {
                // With no reference target the literal is the result, initialized first when null.
                if (value == null)
                {
                    InitializeValue();
                }
                return value;
            }

            //Get from referenced objects
            List<GameObject> goTargets = referenceTarget.GetTargets(context);
            if (goTargets.Count > 0)
            {
                // A data binding takes priority over the ValueHolder: when a binding exists or
                // binding succeeded, the value field is returned as is.
                TryBindData(context, null);
                if (dataBinding != null || didBindData)
                {
                    return value;
                }

                // Only the first resolved target object is consulted.
                ValueHolder vh = goTargets[0].GetComponent<ValueHolder>();
                if (vh != null)
                {
                    // Creates a missing entry on the holder so that it exists for later reads and
                    // writes through the same name.
                    if (vh[referenceName] == null)
                    {
                        vh[referenceName] = new CATValue<string>();
                    }
                    if (vh[referenceName].GetGenericValue(context) == null)
                        return string.Empty;
                    return vh[referenceName].GetGenericValue(context).ToString();
                }
            }

            // Reached when a local name is missing, no target object resolves, or the first target
            // has no ValueHolder; it logs with context.owner and falls back to the literal.
            Debug.LogWarning("Failed retrieving variable value " + referenceName + " (" + context.owner + ")", context.owner);
            if (value == null)
            {
                InitializeValue();
            }
            return value;
        }
    }

    /// <summary>
    /// Localizes literal and holder-held text, but returns global and local values as plain text
    /// without translation.
    /// </summary>
    [System.Serializable]
    public class LocalizedValue : StringValue
    {
        public LocalizedValue() { }

        public LocalizedValue(string value)
            : base(value) { }

        public override string GetValue(CATContext context)
        {


            //Get from globals
            if (referenceTarget.type == CATargetType.Global)
            {
                if (ValueHolder.Globals.ContainsKey(referenceName))
                {
                    if (ValueHolder.Globals[referenceName].GetGenericValue(context) == null)
                        return string.Empty;
                    // Global and local hits are only converted to text here and are never passed
                    // to the localization service.
                    return ValueHolder.Globals[referenceName].GetGenericValue(context).ToString();
                }
                else
                {
                    Debug.LogWarning("Failed finding gobal variable " + referenceName, context.owner);
                    if (value == null)
                    {
                        InitializeValue();
                    }
                    // Every fallback treats the literal as a localization id.
                    return GetLocalizedString(value);
                }
            }

            //Get from local
            if (referenceTarget.type == CATargetType.Local)
            {
                if (context.scope.ContainsKey(referenceName))
                {
                    if (context.scope[referenceName].GetGenericValue(context) == null)
                        return string.Empty;
                    return context.scope[referenceName].GetGenericValue(context).ToString();
                }
            }

            //Get from direct reference
            if (referenceTarget.type == CATargetType.None)
            {
                if (value == null)
                {
                    InitializeValue();
                }

                return GetLocalizedString(value);
            }

            //Get from referenced objects
            List<GameObject> goTargets = referenceTarget.GetTargets(context);
            if (goTargets.Count > 0)
            {
                TryBindData(context, null);
                // Unlike StringValue, only didBindData is checked here, so a binding that did not
                // bind falls through to the ValueHolder lookup.
                if (didBindData)
                {
                    return GetLocalizedString(value);
                }

                ValueHolder vh = goTargets[0].GetComponent<ValueHolder>();
                if (vh != null)
                {
                    if (vh[referenceName] == null)
                    {
                        vh[referenceName] = new CATValue<string>();
                    }
                    if (vh[referenceName].GetGenericValue(context) == null)
                        return string.Empty;
                    // The holder's text is treated as a localization id and translated.
                    return GetLocalizedString(vh[referenceName].GetGenericValue(context).ToString());
                }
            }

            Debug.LogWarning("Failed retrieving variable value " + referenceName + " " + goTargets.Count, context.owner);
            if (value == null)
                InitializeValue();
            return GetLocalizedString(value);
        }

        /// <summary>
        /// Localizes the literal directly, with no reference resolution and no lazy initialization.
        /// </summary>
        public string GetLocalizedString()
        {
            return GetLocalizedString(value);
        }

        /// <summary>
        /// Looks up the service on each call. With no Conductor instance, no registered service, or
        /// a null or empty id, the id itself is returned unchanged, so an empty literal yields an
        /// empty string.
        /// </summary>
        private string GetLocalizedString(string id)
        {
            EldeVia.Localization.ILocalizationService localSystem = null;
            if (Conductor.instance)
            {
                localSystem = Conductor.instance.GetLocalServiceByInterface<EldeVia.Localization.ILocalizationService>();
            }
            if (localSystem != null && !string.IsNullOrEmpty(id))
            {
                return Conductor.instance.GetLocalServiceByInterface<EldeVia.Localization.ILocalizationService>().GetLocalizedString(id);
            }
            return id;
        }
    }

    [System.Serializable]
    public class KeyCodeValue : CATValue<KeyCode>
    {
        public KeyCodeValue() { }
        public KeyCodeValue(KeyCode val)
            : base(val) { }
    }

    [System.Serializable]
    public class PressTypeValue : CATValue<PressType>
    {
        public PressTypeValue() { }

        public PressTypeValue(PressType val)
            : base(val) { }
    }

    [System.Serializable]
    public class MouseButtonValue : CATValue<MouseButton>
    {
        public MouseButtonValue() { }

        public MouseButtonValue(MouseButton val)
            : base(val) { }
    }

    [System.Serializable]
    public class SwipeDirectionValue : CATValue<SwipeDirection>
    {
        public SwipeDirectionValue() { }

        public SwipeDirectionValue(SwipeDirection val)
            : base(val) { }
    }

    [System.Serializable]
    public class GameObjectValue : CATValue<GameObject>
    {
        public GameObjectValue() { }
        public GameObjectValue(GameObject val)
            : base(val) { }
        public GameObjectValue(CATargetType targetType)
            : base(targetType) { }
    }

    [System.Serializable]
    public class ColorValue : CATValue<Color>
    {

        public ColorValue() { }

        public ColorValue(Color val)
            : base(val) { }
    }

    [System.Serializable]
    public class TextureValue : CATValue<Texture>
    {
        public TextureValue() { }

        public TextureValue(Texture val)
            : base(val) { }
    }

    [System.Serializable]
    public class AudioClipValue : CATValue<AudioClip>
    {
        public AudioClipValue() { }

        public AudioClipValue(AudioClip val)
            : base(val) { }
        public AudioClipValue(CATargetType targetType)
            : base(targetType) { }
    }

    [System.Serializable]
    public class AudioMixerGroupValue : CATValue<UnityEngine.Audio.AudioMixerGroup>
    {
        public AudioMixerGroupValue() { }

        public AudioMixerGroupValue(UnityEngine.Audio.AudioMixerGroup val)
            : base(val) { }
        public AudioMixerGroupValue(CATargetType targetType)
            : base(targetType) { }
    }

    [System.Serializable]
    public class AudioClipListValue : CATListValue<AudioClip>
    {
        public AudioClipListValue()
            : base() { }

        /// <summary>
        /// Supplies an empty list when lazy initialization runs, so reading an unset literal gives
        /// a list instead of null; the other list wrappers with this override do the same for their
        /// element types.
        /// </summary>
        protected override void InitializeValue()
        {
            value = new List<AudioClip>();
        }
    }

    [System.Serializable]
    public class LayerMaskValue : CATValue<LayerMask>
    {
        /// <summary>
        /// Both constructors set a None reference target, so the mask is used as a literal;
        /// assigning an int relies on LayerMask's implicit conversion from int.
        /// </summary>
        public LayerMaskValue(int val)
        {
            value = val;
            referenceTarget = new CATarget();
            referenceTarget.type = CATargetType.None;
        }

        public LayerMaskValue()
        {
            // -1 has every bit set, so the default mask includes every layer.
            value = -1;
            referenceTarget = new CATarget();
            referenceTarget.type = CATargetType.None;
        }
    }

    [System.Serializable]
    public class Vector3Value : CATValue<Vector3>
    {

        public Vector3Value() { }
        public Vector3Value(Vector3 val)
            : base(val) { }
        public Vector3Value(CATargetType targetType)
            : base(targetType) { }
    }

    [System.Serializable]
    public class Vector2Value : CATValue<Vector2>
    {
        public Vector2Value() { }
        public Vector2Value(Vector2 val)
            : base(val) { }
    }

    [System.Serializable]
    public class QuaternionValue : CATValue<Quaternion>
    {

        public QuaternionValue() { }
        public QuaternionValue(Quaternion val)
            : base(val) { }
    }

    [System.Serializable]
    public class SpriteValue : CATValue<Sprite>
    {
        public SpriteValue() { }
        public SpriteValue(Sprite val)
            : base(val) { }
    }

    [System.Serializable]
    public class MaterialValue : CATValue<Material>
    {

        public MaterialValue() { }
        public MaterialValue(Material val)
            : base(val) { }
    }

    [System.Serializable]
    public class GameObjectListValue : CATListValue<GameObject>
    {
        public GameObjectListValue(CATargetType targetType)
            : base(targetType) { }

        protected override void InitializeValue()
        {
            value = new List<GameObject>();
        }
    }

    [System.Serializable]
    public class LayerMaskListValue : CATListValue<LayerMask>
    {
        public LayerMaskListValue(CATargetType targetType)
            : base(targetType) { }

        protected override void InitializeValue()
        {
            value = new List<LayerMask>();
        }
    }

    [System.Serializable]
    public class FloatListValue : CATListValue<float>
    {
        public FloatListValue(CATargetType targetType)
            : base(targetType) { }

        protected override void InitializeValue()
        {
            value = new List<float>();
        }
    }

    [System.Serializable]
    public class IntegerListValue : CATListValue<int>
    {
        public IntegerListValue(CATargetType targetType)
            : base(targetType) { }

        protected override void InitializeValue()
        {
            value = new List<int>();
        }
    }

    [System.Serializable]
    public class StringListValue : CATListValue<string>
    {
        public StringListValue(CATargetType targetType)
            : base(targetType) { }

        protected override void InitializeValue()
        {
            value = new List<string>();
        }
    }

    [System.Serializable]
    public class Vector2ListValue : CATListValue<Vector2>
    {
        public Vector2ListValue(CATargetType targetType)
            : base(targetType) { }

        protected override void InitializeValue()
        {
            value = new List<Vector2>();
        }
    }

    [System.Serializable]
    public class Vector3ListValue : CATListValue<Vector3>
    {
        public Vector3ListValue(CATargetType targetType)
            : base(targetType) { }
        protected override void InitializeValue()
        {
            value = new List<Vector3>();
        }
    }

    [System.Serializable]
    public class QuaternionListValue : CATListValue<Quaternion>
    {
        public QuaternionListValue(CATargetType targetType)
            : base(targetType) { }
        protected override void InitializeValue()
        {
            value = new List<Quaternion>();
        }
    }

    [System.Serializable]
    public class SpriteListValue : CATListValue<Sprite>
    {
        public SpriteListValue(CATargetType targetType)
            : base(targetType) { }

        protected override void InitializeValue()
        {
            value = new List<Sprite>();
        }
    }

    [System.Serializable]
    public class MaterialListValue : CATListValue<Material>
    {
        public MaterialListValue(CATargetType targetType)
            : base(targetType) { }
        protected override void InitializeValue()
        {
            value = new List<Material>();
        }
    }

    [System.Serializable]
    public class ParticleListValue : CATListValue<ParticleSystem.Particle>
    {
        public ParticleListValue(CATargetType targetType)
            : base(targetType) { }

        protected override void InitializeValue()
        {
            value = new List<ParticleSystem.Particle>();
        }
    }

    [System.Serializable]
    public class ParticleValue : CATValue<ParticleSystem.Particle>
    {
        public ParticleValue(CATargetType targetType)
            : base(targetType) { }
        protected override void InitializeValue()
        {
            value = new ParticleSystem.Particle();
        }
    }

    [System.Serializable]
    public class ScriptableObjectValue : CATValue<ScriptableObject>
    {
        public ScriptableObjectValue(CATargetType targetType)
            : base(targetType) { }

        public ScriptableObjectValue(ScriptableObject val)
            : base(val) { }
    }

    /// <summary>
    /// Unlike the other list wrappers in this file, this one does not override InitializeValue and
    /// relies on the base class behaviour.
    /// </summary>
    [System.Serializable]
    public class ScriptableObjectListValue : CATListValue<ScriptableObject>
    {

        public ScriptableObjectListValue(CATargetType targetType)
            : base(targetType) { }
    }

    [System.Serializable]
    public class UntypedValue : CATValue<object>
    {
        public UntypedValue(CATargetType targetType)
            : base(targetType) { }

        public UntypedValue(object val)
            : base(val) { }
    }

    [System.Serializable]
    public class UntypedListValue : CATListValue<object>
    {
        public UntypedListValue(CATargetType targetType)
            : base(targetType) { }
        protected override void InitializeValue()
        {
            value = new List<object>();
        }
    }

    [System.Serializable]
    public class DecimalValue : CATValue<decimal>
    {
        public DecimalValue(CATargetType targetType)
            : base(targetType) { }
    }

    [System.Serializable]
    public class DateTimeValue : CATValue<System.DateTime>
    {
        public DateTimeValue() { }

    }

}
