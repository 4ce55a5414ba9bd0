/*
 * Wraps one named value, records which of a fixed set of value kinds it is, and keeps it in the
 * matching typed field. Create is the entry point: it rejects anything that is not a CATValueBase,
 * skips a name and value pair already in the list, and appends the container only when Init
 * recognises the kind. PropertyNames lists the same eighteen kind names that Init can write into
 * type.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace EldeVia.CAT.Values
{
    [Serializable]
    public class CATValueContainer
    {
        /// <summary>
        /// The name the value is listed under; together with value it identifies an entry for
        /// duplicate checks.
        /// </summary>
        public string name;
        public CATValueBase value;
        /// <summary>
        /// Kind name set by Init, such as "FloatValue"; it stays empty when the kind of value is
        /// not supported.
        /// </summary>
        public string type;
        /// <summary>
        /// One slot per supported kind. Init fills at most the slot that matches value, and the
        /// others keep their defaults.
        /// </summary>
        public IntegerValue IntegerValue;
        public FloatValue FloatValue;
        public BoolValue BoolValue;
        public StringValue StringValue;
        public Vector3Value Vector3Value;
        public Vector2Value Vector2Value;
        public ColorValue ColorValue;
        public QuaternionValue quaternionValue;
        public GameObjectValue GameObjectValue;
        public TextureValue TextureValue;
        public SpriteValue SpriteValue;
        public LayerMaskValue LayerMaskValue;
        public KeyCodeValue KeyCodeValue;
        public PressTypeValue PressTypeValue;
        public MouseButtonValue MouseButtonValue;
        public SwipeDirectionValue SwipeDirectionValue;
        public GameObjectListValue GameObjectListValue;
        public StringListValue StringListValue;
        

        /// <summary>
        /// Only stores the pair; Init must run before type or any typed slot is set.
        /// </summary>
        public CATValueContainer(string name, CATValueBase value)
        {
            this.name = name;
            this.value = value;
        }

        /// <summary>
        /// Tests value against each supported CATValue&lt;T&gt; in a fixed order and stops at the
        /// first match, so at most one slot and the type name are set. A value that is a
        /// CATValue&lt;float&gt; is stored as FloatValue in that slot and sets type to
        /// "FloatValue". Returns whether any kind matched.
        /// </summary>
        public bool Init()
        {
            // Cleared first, so the return reflects only this call's match.
            type = string.Empty;
            if (value is CATValue<int>)
            {
                IntegerValue = value as IntegerValue;
                type = "IntegerValue";
            }
            else if (value is CATValue<float>)
            {
                FloatValue = value as FloatValue;
                type = "FloatValue";
            }
            else if (value is CATValue<bool>)
            {
                BoolValue = value as BoolValue;
                type = "BoolValue";
            }
            else if (value is CATValue<string>)
            {
                StringValue = value as StringValue;
                type = "StringValue";
            }
            else if (value is CATValue<Vector3>)
            {
                Vector3Value = value as Vector3Value;
                type = "Vector3Value";
            }
            else if (value is CATValue<Vector2>)
            {
                Vector2Value = value as Vector2Value;
                type = "Vector2Value";
            }
            else if (value is CATValue<Quaternion>)
            {
                quaternionValue = value as QuaternionValue;
                type = "QuaternionValue";
            }
            else if (value is CATValue<KeyCode>)
            {
                KeyCodeValue = value as KeyCodeValue;
                type = "KeyCodeValue";
            }
            else if (value is CATValue<PressType>)
            {
                PressTypeValue = value as PressTypeValue;
                type = "PressTypeValue";
            }
            else if (value is CATValue<MouseButton>)
            {
                MouseButtonValue = value as MouseButtonValue;
                type = "MouseButtonValue";
            }
            else if (value is CATValue<SwipeDirection>)
            {
                SwipeDirectionValue = value as SwipeDirectionValue;
                type = "SwipeDirectionValue";
            }
            else if (value is CATValue<GameObject>)
            {
                GameObjectValue = value as GameObjectValue;
                type = "GameObjectValue";
            }
            else if (value is CATValue<Color>)
            {
                ColorValue = value as ColorValue;
                type = "ColorValue";
            }
            else if (value is CATValue<Texture>)
            {
                TextureValue = value as TextureValue;
                type = "TextureValue";
            }
            else if (value is CATValue<LayerMask>)
            {
                LayerMaskValue = value as LayerMaskValue;
                type = "LayerMaskValue";
            }
            else if (value is CATValue<Sprite>)
            {
                SpriteValue = value as SpriteValue;
                type = "SpriteValue";
            }
            else if (value is CATValue<List<GameObject>>)
            {
                GameObjectListValue = value as GameObjectListValue;
                type = "GameObjectListValue";
            }
            else if (value is CATValue<List<string>>)
            {
                StringListValue = value as StringListValue;
                type = "StringListValue";
            }
            return !string.IsNullOrEmpty(type);
        }

        /// <summary>
        /// A duplicate is an entry with the same value, compared with ==, and the same name,
        /// compared by case-sensitive ordinal equality. The same value under another name is not a
        /// duplicate. The scan is linear in the list's length.
        /// </summary>
        protected static bool Has(string name, CATValueBase value, List<CATValueContainer> list)
        {
            for(int i = 0; i < list.Count; i++)
            {
                if(list[i].value == value && list[i].name.Equals(name))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true only when a container was appended. Calling Create("speed", v, list) twice
        /// with the same float value adds one entry with type "FloatValue" and returns false the
        /// second time. An unsupported kind also returns false and adds nothing.
        /// </summary>
        public static bool Create(string name, ICATValue value, List<CATValueContainer> list)
        {
            CATValueBase gv = value as CATValueBase;
            if(gv == null)
            {
                return false;
            }
            if(Has(name, gv, list))
            {
                return false;
            }
            CATValueContainer container = new CATValueContainer(name, gv);
            if (container.Init())
            {
                list.Add(container);
                return true;
            }
            return false;
        }

        /// <summary>
        /// The same eighteen names as the type strings Init can assign, in a different order.
        /// </summary>
        public static string[] PropertyNames = new string[]
        {
            "IntegerValue",
            "FloatValue",
            "BoolValue",
            "StringValue",
            "Vector3Value",
            "Vector2Value",
            "ColorValue",
            "QuaternionValue",
            "GameObjectValue",
            "TextureValue",
            "SpriteValue",
            "LayerMaskValue",
            "KeyCodeValue",
            "PressTypeValue",
            "MouseButtonValue",
            "SwipeDirectionValue",
            "GameObjectListValue",
            "StringListValue"
        };
    }
}
