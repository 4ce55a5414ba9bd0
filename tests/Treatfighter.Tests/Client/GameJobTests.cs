extern alias EldeViaClient;

using System.Linq;
using ChimaeraPlatform.Storage;
using TreatFighterCalculator.Models;
using Xunit;

namespace Treatfighter.Tests.Client
{
    [Collection("Client host")]
    public class GameJobTests
    {
        readonly ClientHost host;

        public GameJobTests(ClientHost host) { this.host = host; }

        [Fact]
        public void BuyingCrystalsPaysTheirCostWithTheNameUpdate()
        {
            var bundle = StorageService.Single<CrystalBundle>(1);
            var before = host.State.CurrentPlayerInventory.Crystals;
            host.Run<EldeViaClient::PurchaseCrystalsAction>(a => a.bundle = new EldeViaClient::CrystalBundleValue { value = bundle });
            Assert.Equal(before + bundle.Quantity, host.State.CurrentPlayerInventory.Crystals);
            host.Confirm();
            Assert.Equal(before + bundle.Quantity, StorageService.Single<Treatfighter.Models.TreatfighterPlayerInventory>("p/alice", forcePersistent: true).Crystals);
        }
    }
}
