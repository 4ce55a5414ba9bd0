/*
 * Checks the database a freshly started game builds and the hash it keeps of it. The first test
 * counts the stored rows per model type right after import. The other two register a player, mine
 * to block 20, and compare the hash stored for that block with one recomputed from the current
 * state. The third does this after the node drops block 20 and mines a longer branch.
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
    /// <summary>The game's database: the authored content a new one starts with, and its hash.</summary>
    public class GameTestsDatabase
    {
        /// <summary>
        /// Loads every stored row of T and counts them, so each count covers the whole table.
        /// </summary>
        static int Count<T>() where T : IStorable, new() => StorageService.Load<T>().Count();

        [Fact]
        public void ANewDatabaseImportsEveryAuthoredResource()
        {
            // Start without registering, so only imported authored content is in storage when the
            // rows are counted.
            using (var p = new Platform().Start())
            {
                // One row per resource entry, in the import order.
                Assert.Equal(new[] { 14, 1, 1, 17, 10, 1, 2, 1, 3, 3, 1, 1, 1 }, new[]
                {
                    Count<Candy>(), Count<Animation>(), Count<FighterType>(), Count<FighterName>(), Count<FighterMoveBlueprint>(),
                    Count<Recipe>(), Count<Goody>(), Count<GoodyBundle>(), Count<CrystalBundle>(), Count<ActivityRewardsTable>(),
                    Count<SweetenerBlueprint>(), Count<ExpeditionBlueprint>(), Count<TournamentBlueprint>(),
                });
                // And the rows of their parts, whose references are resolved.
                Assert.Equal(15 + 4 + 4, Count<ActivityReward>());
                Assert.Equal(2, Count<BundledGoody>());
                Assert.Equal(2, Count<SweetenerRewardChoice>());
                var recipe = StorageService.Load<Recipe>().Single();
                Assert.Equal(3, recipe.Moves.Count());
                // Values are compared in order: the starter recipe needs three candy entries of 20
                // each.
                Assert.Equal(new[] { 20, 20, 20 }, recipe.RequiredCandy.Values);
                Assert.Equal("Test Table", StorageService.Load<ExpeditionBlueprint>().Single().BaseRewardsTable.Name);
                // Log lines start with their level, so this catches LogError calls but not
                // LogException, whose lines start with "exception".
                Assert.DoesNotContain(p.Log.Lines, l => l.StartsWith("error"));
            }
        }

        [Fact]
        public void EveryTenthBlockStoresTheHashOfTheInventories()
        {
            using (var p = new Platform().StartWithPlayer())
            {
                // Kept to prove the purchase below changes the stored hash.
                var before = p.State.LastDatabaseHash.Hash;
                p.Bundle(10).Purchase();
                p.Confirm();
                // The current height is read once for the count: at height 14 this mines 6 blocks,
                // ending at 20.
                p.Mine(20 - Chimaera.CurrentBlockHeight);
                // An Id of 20 means the hash was stored for block 20, a tenth block.
                Assert.Equal(20, p.State.LastDatabaseHash.Id);
                Assert.NotEqual(before, p.State.LastDatabaseHash.Hash);
                Assert.Equal(p.State.ComputeDatabaseHash(), p.State.LastDatabaseHash.Hash);
            }
        }

        [Fact]
        public void AReversedTenthBlockFindsItsHashUnchangedAndDropsItForTheNewBranch()
        {
            using (var p = new Platform().StartWithPlayer())
            {
                // Reaches block 20 with no commands sent, so the inventories and their hash stay
                // the same on either branch.
                p.Mine(20 - Chimaera.CurrentBlockHeight);
                var rewound = false;
                // The static event is unsubscribed in finally, so the handler cannot outlive this
                // test.
                Action observe = () => rewound = true;
                Chimaera.OnReorganizationDidComplete += observe;
                try
                {
                    // Dropping block 20 and mining two from 19 gives the node a tip of 21, longer
                    // than the old branch.
                    p.Node.InvalidateBlock(p.Node.GetBlockHash(20));
                    p.Node.Mine(2);
                    p.RunUntil(() => rewound);
                }
                finally
                {
                    Chimaera.OnReorganizationDidComplete -= observe;
                }
                // One more block makes sure the platform is processing the new branch.
                p.Mine();
                Assert.Equal(p.Node.GetBlockCount(), Chimaera.CurrentBlockHeight);
                // The hash stored for block 20 on the new branch must match one recomputed from
                // the current state.
                Assert.Equal(p.State.ComputeDatabaseHash(), StorageService.Single<DatabaseHash>(20, true).Hash);
                Assert.DoesNotContain(p.Log.Lines, l => l.StartsWith("error"));
            }
        }
    }
}
