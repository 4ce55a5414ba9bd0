/*
 * Covers the exchange with players alice and bob, and the crystal amounts involved. Listing a
 * fighter costs a 10-crystal fee that is never refunded. A sale moves the fighter to the buyer,
 * takes the price from the buyer, and pays the seller the price less 2 of 50. A listing that is
 * cancelled, or whose expiration passes, returns the fighter to Available.
 */
using System.Linq;
using ChimaeraPlatform;
using Treatfighter.Commands;
using Treatfighter.Models;
using Xunit;

namespace Treatfighter.Tests
{
    /// <summary>Fighters listed on the exchange: bought, cancelled, expired.</summary>
    public class GameTestsExchange
    {
        [Fact]
        public void AListedFighterIsBoughtForItsPriceLessTheExchangeShare()
        {
            using (var p = new Platform().StartWithPlayer())
            {
                // Alice buys 100 crystals, cooks the starter recipe and claims the fighter, so she
                // holds crystals for the fee.
                var fighter = p.CookFighter();
                var sellerCrystals = p.Inventory.Crystals;
                p.Register("bob");
                // Bob ends with 50 after paying 50, so these 100 crystals are his.
                p.Bundle(100).Purchase();
                p.Confirm();
                Chimaera.SetSelectedName("p/alice");
                fighter.ListForSale(50, 1);
                // The status changes before confirmation, as soon as the command is queued.
                Assert.Equal(FighterStatus.Exchange, p.Fighter.Status);
                // The 10-crystal listing fee is taken at once.
                Assert.Equal(sellerCrystals - 10, p.Inventory.Crystals);
                p.Confirm();

                Chimaera.SetSelectedName("p/bob");
                // The listing is on sale to bob, so only he sees the fighter afterwards.
                p.State.FightersForSale.Single().Purchase();
                Assert.Equal(fighter.Id, p.Fighter.Id);
                p.Confirm();
                Assert.Equal(FighterStatus.Available, p.Fighter.Status);
                Assert.Equal(fighter.Id, p.Fighter.Id);
                Assert.Equal(50, p.Inventory.Crystals);
                Assert.Empty(p.State.FightersForSale);
                Chimaera.SetSelectedName("p/alice");
                // Alice paid the fee and received 48 of the 50 price.
                Assert.Equal(sellerCrystals - 10 + 48, p.Inventory.Crystals);
            }
        }

        [Fact]
        public void ACancelledListingReturnsTheFighterAndKeepsTheFee()
        {
            using (var p = new Platform().StartWithPlayer())
            {
                var fighter = p.CookFighter();
                var crystals = p.Inventory.Crystals;
                fighter.ListForSale(50, 1);
                p.Confirm();
                // The fighter is Available again before and after the cancel is mined.
                p.Fighter.ExchangeListing.Cancel();
                Assert.Equal(FighterStatus.Available, p.Fighter.Status);
                p.Confirm();
                Assert.Equal(FighterStatus.Available, p.Fighter.Status);
                Assert.Empty(p.State.FightersForSale);
                // Only the fee is lost: the cancel does not refund it.
                Assert.Equal(crystals - 10, p.Inventory.Crystals);
            }
        }

        [Fact]
        public void AListingIsDelistedOnceABlockPassesItsExpiration()
        {
            using (var p = new Platform().StartWithPlayer())
            {
                // ListForSale counts whole days; the command it sends carries the expiration.
                var listing = new FighterForSale { FighterId = p.CookFighter().Id, Price = 50, Expiration = p.State.CurrentBlockTimeUtc.AddSeconds(2) };
                // The command is sent directly so the expiration can be two seconds after the
                // current block time.
                Command.Submit(TreatfighterCommand.ListFighterForSale, listing);
                p.Confirm();
                Assert.Equal(FighterStatus.Exchange, p.Fighter.Status);
                // Two more blocks must carry a block time past the expiration, and the listing is
                // then dropped.
                p.Mine(2);
                Assert.Equal(FighterStatus.Available, p.Fighter.Status);
                Assert.Null(p.Fighter.ExchangeListing);
            }
        }
    }
}
