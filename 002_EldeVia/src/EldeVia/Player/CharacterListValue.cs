namespace EldeVia.Player
{
    using CAT.Values;
    using System;
    using System.Collections.Generic;
	using UnityEngine;

    /// <summary>
    /// A CAT value variable that references a list of characters from an account.
    /// </summary>
    [Serializable]
	public class CharacterListValue : CATValue<List<Character>> 
    {
        /// <inheritdoc/>
        public CharacterListValue() : base() { }

        /// <inheritdoc/>
        public CharacterListValue(List<Character> val) : base(val) { }
    }

    /// <summary>
    /// Component version of the <see cref="CharacterListValue"/>.
    /// </summary>
    public class CharacterListValueComponent : CATGenericValueComponent<List<Character>>
    {
    }
}
