/*
 * Deterministic random source seeded from a block's seed string, so the same seed always yields
 * the same ints, Guids and shuffles. SetSeed rebuilds the generator only when the seed changes, so
 * repeated calls for one block continue the sequence rather than restart it. SetSeed must run
 * before the first draw, since the generator starts unset. Every draw goes through GetRandom,
 * which refuses while Command.IsPending is set.
 */
using System;
using BitcoinWrapper.Data;
using System.Collections.Generic;

namespace ChimaeraPlatform
{
    public static class Entropy
    {
        static Random random;
        static string currentSeed;

        public static void SetSeed(Block block) { SetSeed(block.Rngseed); }
        public static void SetSeed(string seed)
        {
            if (seed.Equals(currentSeed)) return;
            // The seed hash is computed from the characters directly, so it is the same in every
            // runtime and process.
            int hashCode = StableHash(seed);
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
            // Fisher-Yates shuffle driven by the seeded random sequence.
            for (int i = shuffled.Count - 1; i > 0; i--)
            {
                int j = GetRandom().Next(i + 1);
                T tmp = shuffled[i];
                shuffled[i] = shuffled[j];
                shuffled[j] = tmp;
            }
            return shuffled;
        }

        static int StableHash(string s)
        {
            unchecked
            {
                int hash = 23;
                // Example: for "ab" the hash is (23*31+97)*31+98 = 25208; on long strings,
                // overflow wraps silently inside unchecked.
                foreach (char c in s) hash = hash * 31 + c;
                return hash;
            }
        }

        static Random GetRandom()
        {
            if (Command.IsPending)
            {
                throw new UnauthorizedAccessException("[Random] Using random values while processing pending updates is not allowed.");
            }
            return random;
        }
    }
}
