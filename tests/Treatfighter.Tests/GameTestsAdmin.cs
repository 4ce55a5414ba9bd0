/*
 * Runs admin commands on a fresh platform with one player. The first test checks that only a grant
 * sent after the admin name is registered gives alice a fighter. The second test applies content
 * changes and a grant, confirms them, and then invalidates the block that holds them. It records
 * the content when the reorganization completes and expects the old values. One more block must
 * then bring the new values back.
 */
using System;
using System.Linq;
using ChimaeraPlatform;
using ChimaeraPlatform.Storage;
using Treatfighter.Activities;
using Treatfighter.Models;
using TreatFighterCalculator.Models;
using Xunit;

namespace Treatfighter.Tests
{
    /// <summary>The game administrator's jobs: granting fighters and changing authored content.</summary>
    public class GameTestsAdmin
    {
        /// <summary>
        /// Carries the new values for an authored crystal bundle into UpdateAuthoredCrystalBundle.
        /// </summary>
        class AuthoredCrystalBundle : IAuthoredCrystalBundle
        {
            public Guid AuthoredId { get; set; }
            public int Quantity { get; set; }
            public decimal CHICost { get; set; }
        }

        [Fact]
        public void OnlyTheAdministratorGrantsAFighterFromARecipe()
        {
            using (var p = new Platform().StartWithPlayer())
            {
                var starter = p.Inventory.Recipes.Single().Recipe.AuthoredId;
                // This grant is sent while no admin is registered, so it must not produce the
                // fighter checked below.
                Fighter.AdminGrantToPlayer("alice", starter);
                p.RegisterAdmin();
                Fighter.AdminGrantToPlayer("alice", starter);
                p.Confirm();
                // Selects alice again so that p.Fighter reads her fighter after the admin
                // commands.
                Chimaera.SetSelectedName("p/alice");
                Assert.Equal(starter, p.Fighter.Recipe.AuthoredId);
                Assert.Equal(FighterStatus.Available, p.Fighter.Status);
            }
        }

        [Fact]
        public void ContentChangesAndGrantsOfAReversedBlockAreUndoneThenRedoneOnTheNewBranch()
        {
            using (var p = new Platform().StartWithPlayer())
            {
                var starter = p.Inventory.Recipes.Single().Recipe.AuthoredId;
                p.RegisterAdmin();
                var bundle = p.Bundle(10);
                var table = StorageService.Load<ExpeditionBlueprint>().Single().BaseRewardsTable;
                // Counts the table's rewards before the deletion; the rewound state must show this
                // number again.
                var rewards = StorageService.Load<ActivityReward>(r => r.TableId == table.Id).Count();
                ActivityRewardsTable.DeleteAuthoredRewardsTable(table.AuthoredId);
                CrystalBundle.UpdateAuthoredCrystalBundle(new AuthoredCrystalBundle { AuthoredId = bundle.AuthoredId, Quantity = 20, CHICost = bundle.CHICost });
                Goody.DeleteAuthoredGoody(p.State.Goodies.First().AuthoredId);
                Fighter.AdminGrantToPlayer("alice", starter);
                // The goody deletion already shows in the state before it is confirmed.
                Assert.Single(p.State.Goodies);
                p.Confirm();
                Func<string> content = () => $"bundle {p.State.CrystalBundles.Single(b => b.Id == bundle.Id).Quantity}, goodies {p.State.Goodies.Count()}, fighters {p.State.AllFighters.Count()}, rewards {StorageService.Load<ActivityReward>(r => r.TableId == table.Id).Count()}";
                Assert.Equal("bundle 20, goodies 1, fighters 1, rewards 0", content());

                string rewound = null;
                // Captures the content at the moment the reorganization completes, which is while
                // the confirmed block is undone.
                Action observe = () => rewound = content();
                Chimaera.OnReorganizationDidComplete += observe;
                try
                {
                    // Invalidates the block at the client's current height, which is the block
                    // that carried the admin commands.
                    p.Node.InvalidateBlock(p.Node.GetBlockHash(Chimaera.CurrentBlockHeight));
                    // The transport steps back only while the node is a block past the one undone.
                    p.Node.Mine(2);
                    // Waits until the reorganization handler has recorded the content.
                    p.RunUntil(() => rewound != null);
                }
                finally
                {
                    Chimaera.OnReorganizationDidComplete -= observe;
                }
                // Every change is undone together: the bundle is back to 10, both goodies return,
                // the granted fighter is gone and the reward rows return.
                Assert.Equal($"bundle 10, goodies 2, fighters 0, rewards {rewards}", rewound);
                p.Mine();
                // After one more block on the new branch, every change is in place again.
                Assert.Equal("bundle 20, goodies 1, fighters 1, rewards 0", content());
            }
        }
    }
}
