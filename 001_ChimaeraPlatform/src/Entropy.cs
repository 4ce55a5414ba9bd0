using System;
using BitcoinWrapper.Data;
using System.Collections.Generic;

namespace ChimaeraPlatform
{
    /// <summary>
    /// Deterministic randomness seeded from the block, so every client rolls the same results for
    /// the same block.
    /// </summary>
    public static class Entropy
    {
        static Random random;
        static string currentSeed;

        public static void SetSeed(Block block) { SetSeed(block.Rngseed); }
        public static void SetSeed(string seed)
        {
            // Reseeding is skipped for the same seed, so repeated calls inside one block keep the
            // sequence going instead of restarting it.
            if (seed.Equals(currentSeed)) return;
            // string.GetHashCode is not stable across runtimes or processes on every platform, so
            // the determinism depends on the runtime.
            int hashCode = seed.GetHashCode();
            random = new Random(hashCode);
            currentSeed = seed;
        }

        public static int Next() { return GetRandom().Next(); }
        public static int Next(int maxValue) { return GetRandom().Next(maxValue); }
        public static int Next(int minValue, int maxValue) { return GetRandom().Next(minValue, maxValue); }
        public static Guid Guid()
        {
            byte[] bytes = new byte[16];
            GetRandom().NextBytes(bytes);
            return new Guid(bytes);
        }

        public static List<T> Shuffle<T>(List<T> items)
        {
            List<T> shuffled = new List<T>(items);
            // Comparator results are only -1 or 0, and the order follows List.Sort's internal
            // algorithm.
            shuffled.Sort((x, y) => GetRandom().Next(-1, 1));
            return shuffled;
        }

        static Random GetRandom()
        {
            // Pending execution runs before the block is final, so random values are refused there
            // to avoid rolls that differ from the final block.
            if (Command.IsPending)
            {
                throw new UnauthorizedAccessException("[Random] Using random values while processing pending updates is not allowed.");
            }
            return random;
        }
    }
}
