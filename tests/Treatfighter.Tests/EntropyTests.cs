/*
 * Checks that Entropy depends only on its seed: seeding "seed-a" again replays the same five draws
 * below 1000, and "seed-b" gives a different five.
 */
using System.Linq;
using ChimaeraPlatform;
using Xunit;

namespace Treatfighter.Tests
{
    public class EntropyTests
    {
        [Fact]
        public void SameSeedGivesSameSequence()
        {
            Entropy.SetSeed("seed-a");
            var first = Enumerable.Range(0, 5).Select(_ => Entropy.Next(1000)).ToList();
            Entropy.SetSeed("seed-b");
            var other = Enumerable.Range(0, 5).Select(_ => Entropy.Next(1000)).ToList();
            Entropy.SetSeed("seed-a");
            Assert.Equal(first, Enumerable.Range(0, 5).Select(_ => Entropy.Next(1000)));
            Assert.NotEqual(first, other);
        }
    }
}
