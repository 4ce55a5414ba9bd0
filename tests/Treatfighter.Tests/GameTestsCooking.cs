/*
 * Drives the player's cooking jobs on a fresh platform, one job per test. Each test starts a job,
 * confirms it, mines until the job's ten block duration has passed, and then claims the result.
 * The tests check the inventory and fighter before and after confirmation. The first test turns
 * the starter recipe into a fighter with three moves. The second wins a tournament to make a
 * fighter Bittersweet, then cooks a sweetener on it that adds three moves. The third deconstructs
 * a fighter for candy.
 */
using System.Collections.Generic;
using System.Linq;
using ChimaeraPlatform;
using ChimaeraPlatform.Interfaces;
using Treatfighter.Models;
using Xunit;

namespace Treatfighter.Tests
{
    /// <summary>Cooking: recipes into fighters, sweeteners onto fighters, fighters back into candy.</summary>
    public class GameTestsCooking
    {
        [Fact]
        public void ACookedRecipeBecomesAFighterAfterItsDurationAndIsClaimed()
        {
            using (var p = new Platform().StartWithPlayer())
            {
                p.Bundle(100).Purchase();
                p.Confirm();
                p.Inventory.Recipes.Single().Cook(null);
                Assert.Equal(ActivityState.Running, p.Inventory.Recipes.Single().State);
                // The crystal cost of cooking shows in the inventory at once, before confirmation.
                Assert.Equal(85, p.Inventory.Crystals);
                Assert.Empty(p.Inventory.Candy);
                p.Confirm();
                // After the block that confirms the cooking, nine more blocks leave the recipe
                // Running, and the tenth makes it Cooked.
                p.Mine(9);
                Assert.Equal(ActivityState.Running, p.Inventory.Recipes.Single().State);
                p.Mine();
                var recipe = p.Inventory.Recipes.Single();
                Assert.Equal(ActivityState.Cooked, recipe.State);
                // The recipe is done, but no fighter exists until it is claimed.
                Assert.Empty(p.State.CurrentPlayerFighters);

                recipe.Claim();
                // The claim creates the fighter locally at once, with the id the recipe records.
                Assert.Equal(recipe.CreatedFighterId, p.Fighter.Id);
                p.ConfirmCarried();
                Assert.Empty(p.Inventory.Recipes);
                // A fighter cooked from the starter recipe has three moves.
                Assert.Equal(3, p.Fighter.Moves.Count());
            }
        }

        [Fact]
        public void ASweetenerCookedOnASweetEnoughFighterRaisesItAndGrantsTheChosenRewards()
        {
            using (var p = new Platform().StartWithPlayer())
            {
                var fighter = p.CookFighter();
                p.Register("bob");
                p.RegisterAdmin();
                // A win lifts a fighter's rating from 1000 to 1100, which makes it Bittersweet.
                p.State.SetConfigurationValue("ELOKFactor", 200);
                // Bob gets a fighter so that the tournament has an opponent for alice's fighter.
                p.GrantMovelessFighter("bob");
                Chimaera.SetSelectedName("p/bob");
                p.Bundle(10).Purchase();
                // With p/bob selected, p.Fighter is bob's fighter, so bob joins first and alice
                // joins after selecting her own name again.
                p.State.OpenTournaments.Single().Join(new List<Fighter> { p.Fighter });
                Chimaera.SetSelectedName("p/alice");
                p.State.OpenTournaments.Single().Join(new List<Fighter> { fighter });
                p.Confirm();
                p.Mine(10);
                // Alice's fighter won, and the doubled K factor lifts its rating enough to make it
                // Bittersweet.
                Assert.Equal(Sweetness.Bittersweet, p.Fighter.Sweetness);

                var crystals = p.Inventory.Crystals;
                p.State.Sweeteners.Single().Purchase();
                // The sweetener costs 2 crystals, which are taken from the inventory before
                // confirmation.
                Assert.Equal(crystals - 2, p.Inventory.Crystals);
                p.Confirm();
                var sweetener = p.Inventory.Sweeteners.Single();
                // Picks the only reward choice whose ingredients the player has.
                sweetener.Cook(p.Fighter, sweetener.RewardChoices.Single(c => c.HasIngredients));
                Assert.Equal(ActivityState.Running, p.Inventory.Sweeteners.Single().State);
                // The fighter stays Cooking while the sweetener runs, so it cannot be used for
                // anything else.
                Assert.Equal(FighterStatus.Cooking, p.Fighter.Status);
                p.Confirm();
                p.Mine(10);
                sweetener = p.Inventory.Sweeteners.Single();
                Assert.Equal(ActivityState.Cooked, sweetener.State);
                // Once cooked, the sweetener is recorded as the highest one applied and the
                // fighter is free again.
                Assert.Equal(Sweetness.Bittersweet, p.Fighter.HighestAppliedSweetener);
                Assert.Equal(FighterStatus.Available, p.Fighter.Status);

                // The chosen rewards are three rolls on a table of moves.
                sweetener.Claim();
                // The claim removes the sweetener locally at once, and it stays gone after
                // confirmation.
                Assert.Empty(p.Inventory.Sweeteners);
                p.ConfirmCarried();
                Assert.Empty(p.Inventory.Sweeteners);
                // The three starter moves plus three rolled moves make six.
                Assert.Equal(6, p.Fighter.Moves.Count());
            }
        }

        [Fact]
        public void ADeconstructedFighterReturnsHalfItsRecipeCandyWhenClaimed()
        {
            using (var p = new Platform().StartWithPlayer())
            {
                // Deconstructs the newly cooked fighter straight away.
                p.CookFighter().Deconstruct();
                Assert.Equal(FighterStatus.Deconstructing, p.Fighter.Status);
                p.Confirm();
                p.Mine(10);
                // Deconstruction, like cooking, ends after ten blocks past its confirmation.
                Assert.Equal(ActivityState.Finished, p.Fighter.Deconstruction.State);

                p.Fighter.ClaimDeconstruction();
                Assert.Empty(p.State.CurrentPlayerFighters);
                // The claim removes the fighter and adds 30 candy at once, and both still hold
                // after confirmation.
                Assert.Equal(30, p.Inventory.Candy.Sum(c => c.Amount));
                p.ConfirmCarried();
                Assert.Empty(p.State.CurrentPlayerFighters);
                Assert.Equal(30, p.Inventory.Candy.Sum(c => c.Amount));
            }
        }
    }
}
