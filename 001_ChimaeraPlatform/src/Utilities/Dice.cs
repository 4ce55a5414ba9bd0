using System.Collections.Generic;
using System.Linq;
using ChimaeraPlatform.Models;

namespace ChimaeraPlatform.Utilities
{
    /// <summary>
    /// Weighted rolls through Entropy, so every client rolls the same item for the same block.
    /// </summary>
    public static class Dice
    {
        public static T Roll<T>(IEnumerable<T> items) where T : IProbabilityRollable
        {
            return Roll(items.ToDictionary(i => i, i => i.Probability));
        }

        /// <summary>
        /// Picks a key with a chance proportional to its weight, for example 40 out of 100.
        /// </summary>
        public static T Roll<T>(Dictionary<T, float> weights)
        {
            var roll = Entropy.Next() / (double)int.MaxValue * weights.Values.Sum();
            foreach (var pair in weights)
            {
                roll -= pair.Value;
                if (roll < 0) return pair.Key;
            }
            return weights.Keys.Last();
        }
    }
}
