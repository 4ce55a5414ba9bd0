namespace EldeVia.Player
{
    using CAT.Values;
    using System;
	using UnityEngine;

    /// <summary>
    /// A CAT value variable that references a character.
    /// </summary>
    [Serializable]
	public class CharacterValue : CATValue<Character> 
    {
        /// <inheritdoc/>
        public CharacterValue() : base() { }

        /// <inheritdoc/>
        public CharacterValue(Character val) : base(val) { }
    }

    /// <summary>
    /// Component version of <see cref="CharacterValue"/>
    /// </summary>
    public class CharacterValueComponent : CATGenericValueComponent<Character>
    {
    }
}
