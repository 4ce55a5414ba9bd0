/*
 * Pairs a string value with a Type, which EnumState and EnumStage set to State and Stage when
 * constructed. IsEmpty is true for null or empty text, and Matches is an exact, case-sensitive
 * ordinal comparison against value.
 */
using System;
using UnityEngine;
using EldeVia.Quests;

namespace EldeVia.CAT
{
    [Serializable]
    public class EnumString
    {
        public string value;
        public Type type;

        public bool IsEmpty
        {
            get
            {
                return string.IsNullOrEmpty(value);
            }
        }

        public bool Matches(string text)
        {
            return value.Equals(text);
        }
    }

    [Serializable]
    public class EnumState : EnumString
    {
        public EnumState()
        {
            type = typeof(State);
        }
    }

    [Serializable]
    public class EnumStage : EnumString
    {
        public EnumStage()
        {
            type = typeof(Stage);
        }
    }
}
