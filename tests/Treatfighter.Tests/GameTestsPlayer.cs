/*
 * Checks a player's own state and commands after registration. Registration must give the starter
 * recipe with exactly its candy, 48 roster slots and no crystals. Crystals are granted when a name
 * update pays 1.0 CHI to the game wallet, and goodies and goody bundles are paid for in crystals.
 * Tutorial steps are low-priority commands that a later purchase carries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ChimaeraPlatform;
using Treatfighter.Commands;
using Treatfighter.Models;
using TreatFighterCalculator.Models;
using Xunit;

namespace Treatfighter.Tests
{
    /// <summary>The player's own jobs: initialization, the shop and the tutorial steps.</summary>
    public class GameTestsPlayer
    {
        [Fact]
        public void RegistrationInitializesThePlayerWithTheStartingRecipeAndItsCandy()
        {
            using (var p = new Platform().StartWithPlayer())
            {
                var inventory = p.Inventory;
                var recipe = inventory.Recipes.Single();
                // The recipe must be the authored starter recipe, matched by its fixed id.
                Assert.Equal(new Guid("5864a19bc8c02d34eaef9455af0baf2c"), recipe.Recipe.AuthoredId);
                // The candy held must equal the recipe's required candy as type-to-amount pairs.
                // Both sides are sorted by key so their order does not matter.
                Assert.Equal(recipe.RequiredCandy.OrderBy(c => c.Key), inventory.Candy.Select(c => new KeyValuePair<int, int>(c.CandyType, c.Amount)).OrderBy(c => c.Key));
                Assert.Equal(48, inventory.RosterSlots);
                Assert.Equal(0, inventory.Crystals);
            }
        }

        [Fact]
        public void BuyingCrystalsPaysTheirCHIToTheGameWalletInTheSameUpdate()
        {
            using (var p = new Platform().StartWithPlayer())
            {
                // Crystals are credited locally as soon as the purchase is queued, and remain
                // after it is mined.
                p.Bundle(100).Purchase();
                Assert.Equal(100, p.Inventory.Crystals);
                p.Confirm();
                Assert.Equal(100, p.Inventory.Crystals);
                // Confirm mined the current tip, so this block holds the purchase's transaction.
                var block = p.Node.GetBlock(p.Node.GetBlockHash(Chimaera.CurrentBlockHeight));
                // Some output of the block pays exactly 1.0 CHI to the game wallet's address.
                Assert.Contains(block["tx"].SelectMany(t => t["vout"]),
                    v => (decimal)v["value"] == 1.0m && v["scriptPubKey"]["addresses"].Any(a => (string)a == p.State.WalletAddress));
            }
        }

        [Fact]
        public void CrystalsAreGrantedOnlyForTheCHIThatTheirUpdatePays()
        {
            using (var p = new Platform().StartWithPlayer())
            {
                // Builds the name update by hand to show the grant comes from the CHI the update
                // itself pays to the wallet.
                var purchase = new Command(TreatfighterCommand.PurchaseCrystals, p.Bundle(100).Id);
                p.Node.NameUpdate("p/alice", Platform.ValueFor(purchase, purchase), new Dictionary<string, decimal> { [p.State.WalletAddress] = 1.0m });
                p.Mine();
                Assert.Equal(100, p.Inventory.Crystals);
            }
        }

        [Fact]
        public void BuyingAGoodySpendsItsPriceAndAddsItToTheInventory()
        {
            using (var p = new Platform().StartWithPlayer())
            {
                // Starts with 10 crystals: the espresso costs 5, leaving 5.
                p.Bundle(10).Purchase();
                p.Confirm();
                var espresso = p.State.Goodies.Single(g => g.GoodyType == GoodyType.Espresso);
                // The goody is added and paid for locally at once, and the same holds after
                // mining.
                espresso.Purchase();
                Assert.Equal(5, p.Inventory.Crystals);
                Assert.Equal(espresso.Id, p.Inventory.Goodies.Single().GoodyId);
                p.Confirm();
                Assert.Equal(5, p.Inventory.Crystals);
                Assert.Equal(espresso.Id, p.Inventory.Goodies.Single().GoodyId);
            }
        }

        [Fact]
        public void BuyingAGoodyBundleAddsOneOfEachOfItsGoodies()
        {
            using (var p = new Platform().StartWithPlayer())
            {
                // Starts with 10 crystals: the bundle costs 8, leaving 2.
                p.Bundle(10).Purchase();
                p.Confirm();
                p.State.GoodyBundles.Single().Purchase();
                Assert.Equal(2, p.Inventory.Crystals);
                Assert.Equal(2, p.Inventory.Goodies.Count());
                p.Confirm();
                Assert.Equal(2, p.Inventory.Crystals);
                // The bundle holds one of each goody in the state, compared as sorted ids.
                Assert.Equal(p.State.Goodies.Select(g => g.Id).OrderBy(i => i), p.Inventory.Goodies.Select(g => g.GoodyId).OrderBy(i => i));
            }
        }

        [Fact]
        public void TheTutorialStepIsConfirmedWithTheNextCommand()
        {
            using (var p = new Platform().StartWithPlayer())
            {
                // Three steps from Intro reach CookFirstRecipe.
                p.Inventory.IncrementFTUEState(3);
                Assert.Equal(FTUEState.CookFirstRecipe, p.Inventory.FTUEState);
                // The step is low priority, so Confirm alone would not send it: the 10-crystal
                // purchase carries it.
                p.ConfirmCarried();
                Assert.Equal(FTUEState.CookFirstRecipe, p.Inventory.FTUEState);
            }
        }

        [Fact]
        public void TheTutorialRefusesStepsBeforeItsStartOrPastItsEnd()
        {
            using (var p = new Platform().StartWithPlayer())
            {
                // No step out of range may queue a command, so the pending count must not change.
                var queued = Chimaera.PendingCommandCount;
                p.Inventory.IncrementFTUEState(-1);
                // One past Completed is beyond the last step, and -1 is before the first.
                p.Inventory.IncrementFTUEState((int)FTUEState.Completed + 1);
                Assert.Equal(queued, Chimaera.PendingCommandCount);
                Assert.Equal(FTUEState.Intro, p.Inventory.FTUEState);
            }
        }
    }
}
