using System.Linq;
using ChimaeraPlatform;
using ChimaeraPlatform.Models;
using ChimaeraPlatform.Storage;
using Xunit;

namespace Treatfighter.Tests
{
    public class PlatformTests
    {
        [Fact]
        public void StartSyncsAndRegistersThePlayer()
        {
            using (var p = new Platform().StartWithPlayer("alice"))
            {
                Assert.Equal("p/alice", Chimaera.GetSelectedName());
                Assert.Equal(p.Node.GetBlockCount(), Chimaera.CurrentBlockHeight);
                Assert.True(p.State.CurrentPlayerInventory.IsInitialized);
            }
        }
    }
}
