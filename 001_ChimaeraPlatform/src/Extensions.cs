using System;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;

namespace ChimaeraPlatform
{
    public static class IEnumerableExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source) action(item);
        }

        /// <summary>
        /// Runs the action on each element at once and returns the elements as a list, so the
        /// action never runs again when the result is enumerated.
        /// </summary>
        public static IEnumerable<T> Do<T>(this IEnumerable<T> source, Action<T> action)
        {
            var list = source.ToList();
            list.ForEach(action);
            return list;
        }

        /// <summary>
        /// Enumerates the source twice (Count then ElementAt), so it should be stable. An empty
        /// source makes Next(0, 0) return 0 and ElementAt throw.
        /// </summary>
        public static T GetRandomElement<T>(this IEnumerable<T> source)
        {
            // Goes through Entropy, so it is block-seeded and throws while a pending command is
            // being processed.
            return source.ElementAt(Entropy.Next(0, source.Count()));
        }
    }

    public static class StringExtensions
    {
        /// <summary>
        /// Lowercase hex SHA-256 of the UTF-8 bytes, always 64 characters.
        /// </summary>
        public static string ToHash(this string s)
        {
            using (SHA256 sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(s));
                return BitConverter.ToString(hash).Replace("-", "").ToLower();
            }
        }
    }
}
