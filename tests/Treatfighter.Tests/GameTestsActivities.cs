/*
 * Xunit integration tests of fighters sent on expeditions and entered in tournaments, each run on
 * a Platform started with the player "p/alice" and disposed at the end of its using block. Game
 * time moves forward by mining blocks, and the asserts read fighter status, activity state and
 * inventory from the player's state or from StorageService. Tests that need admin rights call
 * RegisterAdmin, change the authored rewards tables, and then select "p/alice" again before they
 * play.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ChimaeraPlatform;
using ChimaeraPlatform.Interfaces;
using ChimaeraPlatform.Storage;
using Treatfighter.Activities;
using Treatfighter.Models;
using TreatFighterCalculator.Models;
using Xunit;

namespace Treatfighter.Tests
{
    /// <summary>Fighters away on expeditions and in tournaments.</summary>
    public class GameTestsActivities
    {
        [Fact]
        public void AnExpeditionReturnsItsFighterAfterItsDurationWithARewardToClaim()
        {
            using (var p = new Platform().StartWithPlayer())
            {
                p.State.OpenExpeditions.Single().SendFighter(p.CookFighter());
                Assert.Equal(FighterStatus.Expedition, p.Fighter.Status);
                Assert.Equal(ActivityState.Running, p.State.CurrentPlayerExpeditions.Single().State);
                // The tests confirm before they mine, so the nine blocks below are counted from
                // after the confirmation.
                p.Confirm();
                // Nine blocks after confirmation the fighter is still away, and the next block
                // resolves the expedition.
                p.Mine(9);
                Assert.Equal(FighterStatus.Expedition, p.Fighter.Status);
                p.Mine();
                var expedition = p.State.CurrentPlayerExpeditions.Single();
                Assert.Equal(ActivityState.Resolved, expedition.State);
                Assert.Equal(FighterStatus.Available, p.Fighter.Status);

                // One roll on the expedition's table: a stack of candy or a recipe.
                expedition.ClaimRewards();
                Assert.Empty(p.State.CurrentPlayerExpeditions);
                Assert.Equal(1, p.Inventory.Candy.Count() + p.Inventory.Recipes.Count());
                // After the claim is confirmed, the state is the same: no expedition and exactly
                // one reward.
                p.ConfirmCarried();
                Assert.Empty(p.State.CurrentPlayerExpeditions);
                Assert.Equal(1, p.Inventory.Candy.Count() + p.Inventory.Recipes.Count());
            }
        }

        [Fact]
        public void AnExpeditionResolvedWithoutItsFighterIsReversedByAReorganization()
        {
            using (var p = new Platform().StartWithPlayer())
            {
                p.State.OpenExpeditions.Single().SendFighter(p.CookFighter());
                p.Confirm();
                // The fighter is destroyed while away, and the expedition resolves anyway.
                p.Fighter.Destroy();
                p.Mine(10);
                Assert.Equal(ActivityState.Resolved, StorageService.Load<ExpeditionInstance>().Single().State);

                ActivityState? rewound = null;
                Action observe = () => rewound = StorageService.Load<ExpeditionInstance>().Single().State;
                // The handler is removed in finally, so it does not stay attached to the Chimaera
                // event after this test.
                Chimaera.OnReorganizationDidComplete += observe;
                try
                {
                    // Invalidating the tip block and mining two replacements forces a
                    // reorganization, and the handler records the expedition's state once the
                    // reorganization completes.
                    p.Node.InvalidateBlock(p.Node.GetBlockHash(Chimaera.CurrentBlockHeight));
                    p.Node.Mine(2);
                    p.RunUntil(() => rewound != null);
                }
                finally
                {
                    Chimaera.OnReorganizationDidComplete -= observe;
                }
                // The reorganization takes the expedition back from Resolved to Resolving.
                Assert.Equal(ActivityState.Resolving, rewound);
                // The test also requires that no line in the log starts with "exception".
                Assert.DoesNotContain(p.Log.Lines, l => l.StartsWith("exception"));
            }
        }

        /// <summary>
        /// Minimal implementation of the authored interface, so the test can pass a table of its
        /// own to UpdateAuthoredRewardsTable.
        /// </summary>
        class RewardsTable : IActivityRewardsTable
        {
            public Guid AuthoredId { get; set; }
            public string Name { get; set; }
            public List<IActivityReward> Rewards { get; set; }
        }

        class Reward : IActivityReward
        {
            public RewardType Type { get; set; }
            public Quality GeneratedRecipeQuality { get; set; }
            public Guid CraftedRecipeId { get; set; }
            public Guid MoveId { get; set; }
            public ArmorType ArmorType { get; set; }
            public Guid AnimationId { get; set; }
            public Guid CandyType { get; set; }
            public Guid ListTableId { get; set; }
            public int Quantity { get; set; }
            public int Weight { get; set; }
        }

        [Fact]
        public void AZeroWeightRewardIsNeverRolled()
        {
            using (var p = new Platform().StartWithPlayer())
            {
                var table = StorageService.Load<ExpeditionBlueprint>().Single().BaseRewardsTable;
                p.RegisterAdmin();
                // The new table keeps the old ID and name. Its candy entry has weight 0 and its
                // recipe entry weight 1, so out of a total weight of 1 every roll lands on the
                // recipe.
                ActivityRewardsTable.UpdateAuthoredRewardsTable(new RewardsTable
                {
                    AuthoredId = table.AuthoredId,
                    Name = table.Name,
                    Rewards = new List<IActivityReward>
                    {
                        new Reward { Type = RewardType.Candy, CandyType = StorageService.Load<Candy>().First().AuthoredId, Quantity = 1, Weight = 0 },
                        new Reward { Type = RewardType.GeneratedRecipe, GeneratedRecipeQuality = Quality.Common, Weight = 1 },
                    },
                });
                // Selection goes back to the player after the admin changes so the expedition
                // below is alice's.
                Chimaera.SetSelectedName("p/alice");
                p.State.OpenExpeditions.Single().SendFighter(p.CookFighter());
                p.Confirm();
                p.Mine(10);

                p.State.CurrentPlayerExpeditions.Single().ClaimRewards();
                p.ConfirmCarried();
                Assert.Empty(p.Inventory.Candy);
                Assert.Single(p.Inventory.Recipes);
            }
        }

        [Fact]
        public void AFighterComesBackFromAnExpeditionWhoseRewardsTableWasDeleted()
        {
            using (var p = new Platform().StartWithPlayer())
            {
                p.RegisterAdmin();
                // With its rewards table deleted, the expedition still has to resolve and release
                // its fighter.
                ActivityRewardsTable.DeleteAuthoredRewardsTable(StorageService.Load<ExpeditionBlueprint>().Single().BaseRewardsTable.AuthoredId);
                Chimaera.SetSelectedName("p/alice");
                p.State.OpenExpeditions.Single().SendFighter(p.CookFighter());
                p.Confirm();
                p.Mine(10);
                Assert.Equal(ActivityState.Resolved, p.State.CurrentPlayerExpeditions.Single().State);
                Assert.Equal(FighterStatus.Available, p.Fighter.Status);
            }
        }

        [Fact]
        public void AnOwnedEspressoIsSpentOnTheNextExpeditionAndHalvesIt()
        {
            using (var p = new Platform().StartWithPlayer())
            {
                var fighter = p.CookFighter();
                // The espresso is bought before the fighter is sent, so this expedition uses it.
                p.State.Goodies.Single(g => g.GoodyType == GoodyType.Espresso).Purchase();
                p.State.OpenExpeditions.Single().SendFighter(fighter);
                p.Confirm();
                // Confirming the sending records one use of the goody.
                Assert.Equal(1, p.Inventory.Goodies.Single().UseCount);
                // With the espresso, the fighter is still away four blocks after confirmation and
                // is back after the fifth, half of the ten blocks used elsewhere.
                p.Mine(4);
                Assert.Equal(FighterStatus.Expedition, p.Fighter.Status);
                p.Mine();
                Assert.Equal(FighterStatus.Available, p.Fighter.Status);
            }
        }

        [Fact]
        public void AFighterEntersAnOpenTournamentForItsFeeAndLeavesIt()
        {
            using (var p = new Platform().StartWithPlayer())
            {
                var fighter = p.CookFighter();
                var crystals = p.Inventory.Crystals;
                p.State.OpenTournaments.Single().Join(new List<Fighter> { fighter });
                Assert.Equal(FighterStatus.Tournament, p.Fighter.Status);
                // The 5-crystal fee is taken when the fighter joins, before the join is confirmed.
                Assert.Equal(crystals - 5, p.Inventory.Crystals);
                p.Confirm();
                var tournament = p.State.CurrentPlayerTournaments.Single();
                Assert.Equal(ActivityState.OpenForJoining, tournament.State);

                tournament.Leave();
                Assert.Equal(FighterStatus.Available, p.Fighter.Status);
                p.Confirm();
                Assert.Equal(FighterStatus.Available, p.Fighter.Status);
                Assert.Empty(p.State.TournamentInstances);
                // Leaving frees the fighter and removes the tournament instance, but the fee is
                // not returned.
                Assert.Equal(crystals - 5, p.Inventory.Crystals);
            }
        }

        [Fact]
        public void AFullTournamentIsFoughtAfterItsDurationAndItsRewardsAreClaimed()
        {
            using (var p = new Platform().StartWithPlayer())
            {
                var fighter = p.CookFighter();
                p.Register("bob");
                p.RegisterAdmin();
                // Bob's fighter has no moves, and alice's fighter beats it in the asserts below.
                p.GrantMovelessFighter("bob");
                Chimaera.SetSelectedName("p/bob");
                // Bob buys a bundle before joining so he can pay the entry fee.
                p.Bundle(10).Purchase();
                p.State.OpenTournaments.Single().Join(new List<Fighter> { p.Fighter });
                Chimaera.SetSelectedName("p/alice");
                p.State.OpenTournaments.Single().Join(new List<Fighter> { fighter });
                // Two entrants fill the tournament, and each of their fighters shows Tournament
                // status.
                Assert.Equal(2, p.State.AllFighters.Count(f => f.Status == FighterStatus.Tournament));
                p.Confirm();
                var tournament = p.State.TournamentInstances.Single();
                Assert.Equal(ActivityState.Full, tournament.State);
                p.Mine(10);

                tournament = p.State.TournamentInstances.Single();
                Assert.Equal(ActivityState.Done, tournament.State);
                // After ten blocks the tournament has been fought. Alice is the winner, her
                // fighter's rating is 1025 and she is credited with one tournament won.
                Assert.Equal("p/alice", tournament.WinnerId);
                Assert.Equal(1025, p.Fighter.Rating);
                Assert.Equal(1, p.Inventory.TournamentsWon);
                Assert.Equal(FighterStatus.Available, p.Fighter.Status);

                tournament.ClaimRewards();
                p.ConfirmCarried();
                Assert.True(p.Inventory.Candy.Any() || p.Inventory.Recipes.Any());
                Chimaera.SetSelectedName("p/bob");
                // Bob claims too. The instance goes away only after both players have claimed and
                // the claims are confirmed.
                tournament.ClaimRewards();
                p.ConfirmCarried();
                Assert.Empty(p.State.TournamentInstances);
            }
        }
    }
}
