/*
 * Drives the game's client jobs end to end against a shared ClientHost, which holds player
 * "p/alice" and the chain of mined blocks. Each purchase or cooking test runs a client action
 * through host.Run and checks the current player's state at once. It then calls host.Confirm or
 * host.Mine and checks the rows read with forcePersistent. Tests that register or select another
 * player restore the selection to alice in a finally block, because later tests read alice's
 * inventory. The helpers at the end build set-up such as new players and cooked fighters from the
 * same client actions, and MineUntil polls for results that appear only after blocks are mined.
 */
extern alias EldeViaClient;

using System;
using System.Collections.Generic;
using System.Linq;
using ChimaeraPlatform;
using ChimaeraPlatform.Interfaces;
using ChimaeraPlatform.Models;
using ChimaeraPlatform.Storage;
using EldeViaClient::EldeVia.CAT;
using EldeViaClient::EldeVia.CAT.Values;
using Treatfighter.Models;
using TreatFighterCalculator.Models;
using UnityEngine;
using Xunit;

namespace Treatfighter.Tests.Client
{
    /// <summary>
    /// Tests in the same xUnit collection do not run in parallel with each other, so these tests
    /// share the ClientHost fixture one at a time.
    /// </summary>
    [Collection("Client host")]
    public class GameJobTests : ClientJobs
    {
        public GameJobTests(ClientHost host) : base(host) { }

        /// <summary>
        /// The service's GameObject lists (names, recipes, candy, treats, sweeteners) are what the
        /// tests compare against stored state.
        /// </summary>
        static EldeViaClient::TreatfighterGameService Service => (EldeViaClient::TreatfighterGameService)ClientHost.Service;

        [Fact]
        public void BuyingCrystalsPaysTheirCostWithTheNameUpdate()
        {
            var bundle = StorageService.Single<CrystalBundle>(1);
            var before = host.State.CurrentPlayerInventory.Crystals;
            host.Run<EldeViaClient::PurchaseCrystalsAction>(a => a.bundle = new EldeViaClient::CrystalBundleValue { value = bundle });
            // The crystals rise by the bundle's Quantity in the current player state before
            // Confirm, and in alice's persistent inventory after it.
            Assert.Equal(before + bundle.Quantity, host.State.CurrentPlayerInventory.Crystals);
            host.Confirm();
            Assert.Equal(before + bundle.Quantity, StorageService.Single<Treatfighter.Models.TreatfighterPlayerInventory>("p/alice", forcePersistent: true).Crystals);
        }

        [Fact]
        public void TheFirstLaunchRefusesAnEmptyNameAndAsksAgain()
        {
            // The fixture's empty answer came first, then the host's: the client asked twice and went
            // on with alice.
            Assert.Equal(2, host.Events.Count(e => e.Key == "OnFirstLaunch"));
            Assert.Contains(Service.LocalNames, n => n.name == "p/alice");
        }

        [Fact]
        public void RegisteringANameMakesItExistAndStartsItsPlayer()
        {
            // The name is "p/t" plus the first eight hex characters of a new GUID, and the next
            // line asserts it is not yet taken.
            var name = "p/t" + Guid.NewGuid().ToString("N").Substring(0, 8);
            Assert.False(NameExists(name));
            // A screen reads the crystals every frame, and the node answers each block worker's
            // first call late: the frames run while the worker waits to process the block.
            Listen<CrystalsTrigger>(t => t.comparison = new FloatValue(0f));
            var logger = Logger.logger;
            // The logger is swapped for SlowNode, and the finally block restores it even if an
            // assertion fails.
            Logger.logger = new SlowNode(logger);
            try
            {
                host.Run<EldeViaClient::RegisterNameAction>(a => a.newName = new StringValue(name));
                // A single mined block is enough for the registered name to exist.
                host.Mine();
                Assert.True(NameExists(name));
                WaitForPlayer(name);
                MineUntil(() => PersistentInventory(name)?.IsInitialized == true ? name : null);
                // A ProcessedBlock row must be stored at the history's last processed height, so
                // the block worker finished despite the delay.
                Assert.NotNull(StorageService.Single<ProcessedBlock>(Chimaera.History.LastProcessedBlockHeight, forcePersistent: true));
                Assert.Contains(Service.LocalNames, n => n.name == name);
                // The new player holds exactly one recipe, and its candy rows match the recipe's
                // RequiredCandy entries one for one.
                var recipe = Assert.Single(Service.RecipesGO.Select(Held<RecipeInstance>));
                Assert.Equal(name, recipe.InventoryId);
                Assert.Equal(recipe.RequiredCandy.Count, Service.CandyGO.Select(Held<CandyInstance>).Count(c => c.InventoryId == name));
            }
            finally
            {
                Logger.logger = logger;
                // Later tests assume alice is selected, so the selection is reset even when this
                // test fails.
                SelectAlice();
            }
        }

        /// <summary>The platform's log, holding the block worker a moment after the node answers its first call.</summary>
        sealed class SlowNode : ILogger
        {
            readonly ILogger inner;
            public SlowNode(ILogger inner) { this.inner = inner; }
            public void Debug(object message) => inner.Debug(message);
            public void Log(object message)
            {
                inner.Log(message);
                // The 300 ms sleep runs on the logging thread after forwarding, and follows every
                // message that starts with this prefix. All other calls only forward.
                if (message.ToString().StartsWith("[BlockTransporter] Blockchain Info")) System.Threading.Thread.Sleep(300);
            }
            public void LogWarning(object message) => inner.LogWarning(message);
            public void LogError(object message) => inner.LogError(message);
            public void LogException(Exception exception) => inner.LogException(exception);
        }

        [Fact]
        public void SelectingANameSwitchesThePlayerAndItsLists()
        {
            // Uses any local name other than alice, and registers a new player only when there is
            // none.
            var other = Service.LocalNames.Select(n => n.name).FirstOrDefault(n => n != "p/alice") ?? NewPlayer();
            try
            {
                // The name is passed as a GameObjectValue wrapping the LocalNames entry. Relisted
                // waits for the GameReady that follows the rebuild.
                Relisted(() => host.Run<EldeViaClient::SetSelectedNameAction>(a => a.Name = new GameObjectValue { value = Service.LocalNames.Single(n => n.name == other) }));
                AssertListsOf(other);

                // The scene's value of the selected name selects through the same platform call.
                var values = new GameObject("Values");
                var selected = new GameObject("SelectedName").AddComponent<SelectedNameValueComponent>();
                selected.transform.SetParent(values.transform);
                // The Values object carries the ValueHolder and serves as the context owner for
                // the SelectedName child.
                values.AddComponent<ValueHolder>();
                var context = new CATContext(values);
                var alice = Service.LocalNames.Single(n => n.name == "p/alice");
                Relisted(() => selected.SetValue(context, alice));
                AssertListsOf("p/alice");
                // Reading the value back yields the very LocalNames entry for alice, not an equal
                // copy.
                Assert.Same(Service.LocalNames.Single(n => n.name == "p/alice"), selected.GetValue(context));
            }
            finally { SelectAlice(); }
        }

        [Fact]
        public void BuyingAGoodyPaysItsPriceAndGivesItToThePlayer()
        {
            var goody = StorageService.Single<Goody>(1);
            BuyCrystals(1);
            var crystals = host.State.CurrentPlayerInventory.Crystals;
            // The count covers only alice's OwnedGoody rows for this goody whose DeletedHeight is
            // 0.
            var owned = OwnedGoodies(goody);
            host.Run<EldeViaClient::PurchaseGoodyAction>(a => a.goodie = new EldeViaClient::GoodyValue { value = goody });
            Assert.Equal(crystals - goody.Price, host.State.CurrentPlayerInventory.Crystals);
            host.Confirm();
            Assert.Equal(crystals - goody.Price, PersistentInventory("p/alice").Crystals);
            Assert.Equal(owned + 1, OwnedGoodies(goody));
        }

        [Fact]
        public void BuyingAGoodyBundlePaysItsPriceAndGivesItsGoodies()
        {
            var bundle = StorageService.Single<GoodyBundle>(1);
            var contents = bundle.BundledGoodies.ToList();
            BuyCrystals(1);
            var crystals = host.State.CurrentPlayerInventory.Crystals;
            // Counts are taken per bundled entry, in the same order as contents, so the final
            // check can pair them by index.
            var owned = contents.Select(b => OwnedGoodies(b.Goody)).ToList();
            host.Run<EldeViaClient::PurchaseGoodyBundleAction>(a => a.bundle = new EldeViaClient::GoodyBundleValue { value = bundle });
            Assert.Equal(crystals - bundle.Price, host.State.CurrentPlayerInventory.Crystals);
            host.Confirm();
            Assert.Equal(crystals - bundle.Price, PersistentInventory("p/alice").Crystals);
            // Each count must rise by its entry's Quantity. For example, counts [2, 0] with
            // quantities [1, 3] must become [3, 3].
            Assert.Equal(owned.Select((n, i) => n + contents[i].Quantity), contents.Select(b => OwnedGoodies(b.Goody)));
        }

        [Fact]
        public void CookingARecipeAndClaimingItMakesAFighter()
        {
            var name = NewPlayer();
            try
            {
                var fighter = CookAndClaimStartingRecipe(name);
                Assert.Equal(FighterStatus.Available, fighter.Status);
                // The claimed fighter must also be listed among the service's available treats.
                Assert.Contains(Service.AvailableTreatsGO, t => Held<Fighter>(t).Id == fighter.Id);
            }
            finally { SelectAlice(); }
        }

        [Fact]
        public void DeconstructingAFighterAndClaimingItGivesCandyBack()
        {
            var name = NewPlayer();
            try
            {
                var fighter = CookAndClaimStartingRecipe(name);
                var candy = TotalCandy();
                host.Run<EldeViaClient::DeconstructFighterAction>(a => a.fighter = new EldeViaClient::FighterValue { value = fighter });
                // Right after the action, the stored fighter already shows Deconstructing, before
                // any Confirm.
                Assert.Equal(FighterStatus.Deconstructing, StorageService.Single<Fighter>(fighter.Id).Status);
                host.Confirm();
                // The treat's holder shows its deconstruction, as the scene reads it for the claim.
                var treat = Service.TreatsGO.Single(t => Held<Fighter>(t).Id == fighter.Id).GetComponent<EldeViaClient::ObjectHolderComponent>();
                // Mines until the treat holder's Deconstruction object reports Finished, then
                // returns that deconstruction record.
                var deconstruction = MineUntil(() => treat.Deconstruction is GameObject d && Held<Deconstruction>(d).State == ActivityState.Finished ? Held<Deconstruction>(d) : null);
                var returned = deconstruction.Candy.Sum(c => c.Quantity);
                Assert.True(returned > 0);
                host.Run<EldeViaClient::ClaimDeconstructedFighterAction>(a => a.deconstruction = new EldeViaClient::DeconstructionValue { value = deconstruction });
                host.Confirm();
                // Both the persistent candy total and the service's candy objects rise by exactly
                // the returned amount.
                Assert.Equal(candy + returned, PersistentInventory(name).GetCandy().Sum(c => c.Amount));
                Assert.Equal(candy + returned, Service.CandyGO.Sum(c => Held<CandyInstance>(c).Amount));
                Assert.DoesNotContain(Service.TreatsGO, t => Held<Fighter>(t).Id == fighter.Id);
                // After the claim the fighter is gone from the treat list and from storage.
                Assert.Null(StorageService.Single<Fighter>(fighter.Id));
            }
            finally { SelectAlice(); }
        }

        [Fact]
        public void ASweetenerCooksOnASweetEnoughFighterWithTheChosenReward()
        {
            var name = NewPlayer();
            try
            {
                var fighter = CookAndClaimStartingRecipe(name);
                // The check asks for any fighter between Bittersweet and Super_Sweet, and a
                // freshly claimed fighter must fail it.
                Func<bool> sweetEnough = () => Check<EldeViaClient::AnyFighterWithSweetnessCondition>(c =>
                {
                    c.minSweetness = new EldeViaClient::SweetnessValue { value = Sweetness.Bittersweet };
                    c.maxSweetness = new EldeViaClient::SweetnessValue { value = Sweetness.Super_Sweet };
                });
                Assert.False(sweetEnough());
                // No client job raises a rating to 1100 in a test: only tournament wins do, and who
                // wins is drawn from the block hashes. The stored fighter is given that rating, as a
                // tournament's resolution would, and the game's own rule sets its sweetness.
                fighter.Rating = 1100;
                fighter.UpdateSweetness();
                fighter.Save();
                // One mined block after the save lets the client see the raised sweetness.
                host.Mine();
                Assert.True(sweetEnough());
                // The one-fighter check fails an empty slot.
                Func<Fighter, bool> fighterSweetEnough = f => Check<FighterSweetnessCondition>(c =>
                {
                    c.fighter = new EldeViaClient::FighterValue { value = f };
                    c.minSweetness = new EldeViaClient::SweetnessValue { value = Sweetness.Bittersweet };
                    c.maxSweetness = new EldeViaClient::SweetnessValue { value = Sweetness.Any };
                });
                Assert.True(fighterSweetEnough(fighter) && !fighterSweetEnough(null));
                Func<bool> applicable = () => Check<EldeViaClient::HasApplicableSweetenerCondition>(c => c.fighter = new EldeViaClient::FighterValue { value = fighter });
                // Before any sweetener is bought, none applies to this fighter.
                Assert.False(applicable());

                var blueprint = Held<SweetenerBlueprint>(Service.SweetenersGO.Single());
                BuyCrystals(1);
                var crystals = host.State.CurrentPlayerInventory.Crystals;
                host.Run<EldeViaClient::PurchaseSweetenerAction>(a => a.sweetener = new EldeViaClient::SweetenerBlueprintValue { value = blueprint });
                Assert.Equal(crystals - blueprint.Price, host.State.CurrentPlayerInventory.Crystals);
                host.Confirm();
                // Once the purchase is confirmed, the sweetener becomes applicable to the fighter.
                Assert.True(applicable());
                var sweetener = Held<SweetenerInstance>(Service.MySweetenersGO.Single());
                Assert.Equal(blueprint.Id, sweetener.SweetenerId);

                // The sweetener's holder offers its reward choices with the moves each may give; the
                // one taken needs no candy, as the starting candy went into the recipe.
                var choiceHolder = Service.MySweetenersGO.Single().GetComponent<EldeViaClient::ObjectHolderComponent>().RewardChoices
                    .Select(c => c.GetComponent<EldeViaClient::ObjectHolderComponent>()).Single(c => !((SweetenerRewardChoice)c.Object).RequiredCandy.Any());
                var choice = (SweetenerRewardChoice)choiceHolder.Object;
                // The holder lists exactly as many move choices as the reward table has rewards of
                // type Move.
                Assert.Equal(choice.RewardsTable.Rewards.Count(r => r.Type == RewardType.Move), choiceHolder.RewardChoiceMoves.Count);
                host.Run<EldeViaClient::SetRewardChoiceAction>(a =>
                {
                    a.sweetener = new EldeViaClient::SweetenerInstanceValue { value = sweetener };
                    a.rewardChoice = new EldeViaClient::SweetenerRewardChoiceValue { value = choice };
                });
                // Setting the reward choice is what leaves the sweetener with its ingredients
                // before cooking.
                Assert.True(sweetener.HasIngredients);
                host.Run<EldeViaClient::CookSweetenerAction>(a =>
                {
                    a.sweetener = new EldeViaClient::SweetenerInstanceValue { value = sweetener };
                    a.rewardChoice = new EldeViaClient::SweetenerRewardChoiceValue { value = choice };
                    a.fighter = new EldeViaClient::FighterValue { value = fighter };
                });
                host.Confirm();
                Assert.Equal(ActivityState.Running, Held<SweetenerInstance>(Service.MySweetenersGO.Single()).State);
                // While the sweetener is cooking, it no longer counts as applicable.
                Assert.False(applicable());
                sweetener = MineUntil(() => Held<SweetenerInstance>(Service.MySweetenersGO.Single()) is var s && s.State == ActivityState.Cooked ? s : null);
                host.Run<EldeViaClient::ClaimCookedSweetenerAction>(a => a.sweetener = new EldeViaClient::SweetenerInstanceValue { value = sweetener });
                // Claiming removes the sweetener from the service's list at once. The crystal
                // purchase that follows gives Confirm a command to carry the claim.
                Assert.Empty(Service.MySweetenersGO);
                BuyCrystals(1);
                host.Confirm();
                Assert.Equal(Sweetness.Bittersweet, StorageService.Single<Fighter>(fighter.Id, forcePersistent: true).HighestAppliedSweetener);
                // The fighter gains exactly BaseRollCount moves whose source is this sweetener.
                Assert.Equal(choice.BaseRollCount, StorageService.PersistentStorage.Table<MoveInstance>()
                    .Count(m => m.FighterId == fighter.Id && m.RewardSource == RewardSource.Sweetener && m.RewardSourceId == sweetener.Id));
            }
            finally { SelectAlice(); }
        }

        // --- the jobs' set-up, done through the client's own jobs ---

        /// <summary>
        /// Cooks the player's starting recipe and claims its fighter. A claim waits in the queue
        /// for the player's next command to carry it; here that is a crystal purchase.
        /// </summary>
        Fighter CookAndClaimStartingRecipe(string name)
        {
            var recipe = Held<RecipeInstance>(Service.RecipesGO.Single());
            // Two crystal purchases come before the cook, and its cost is checked against the
            // count read just after them.
            BuyCrystals(2);
            var crystals = host.State.CurrentPlayerInventory.Crystals;
            var candy = TotalCandy();
            host.Run<EldeViaClient::CookRecipeAction>(a => a.recipe = new EldeViaClient::RecipeValue { value = recipe });
            Assert.Equal(crystals - recipe.CookCost, host.State.CurrentPlayerInventory.Crystals);
            // Candy falls by the sum of all RequiredCandy quantities, not by the number of candy
            // kinds.
            Assert.Equal(candy - recipe.RequiredCandy.Values.Sum(), TotalCandy());
            host.Confirm();
            Assert.Equal(ActivityState.Running, Held<RecipeInstance>(Service.RecipesGO.Single()).State);
            // The treat count is taken before the claim, so the claim must add exactly one.
            var fighters = Service.TreatsGO.Count;
            recipe = MineUntil(() => Held<RecipeInstance>(Service.RecipesGO.Single()) is var r && r.State == ActivityState.Cooked ? r : null);
            host.Run<EldeViaClient::ClaimCookedRecipeAction>(a => a.recipe = new EldeViaClient::RecipeInstanceValue { value = recipe });
            // The claim empties the recipe list and adds the treat at once, before any Confirm.
            Assert.Empty(Service.RecipesGO);
            Assert.Equal(fighters + 1, Service.TreatsGO.Count);
            BuyCrystals(1);
            host.Confirm();
            var fighter = StorageService.Single<Fighter>(recipe.CreatedFighterId, forcePersistent: true);
            Assert.Equal(name, fighter.InventoryId);
            // After the claim is confirmed, the recipe row is gone from persistent storage.
            Assert.Null(StorageService.Single<RecipeInstance>(recipe.Id, forcePersistent: true));
            Assert.Contains(Service.TreatsGO, t => Held<Fighter>(t).Id == fighter.Id);
            return fighter;
        }

        /// <summary>Registers a new player with the client's RegisterNameAction, which also selects it.</summary>
        string NewPlayer()
        {
            var name = "p/t" + Guid.NewGuid().ToString("N").Substring(0, 8);
            host.Run<EldeViaClient::RegisterNameAction>(a => a.newName = new StringValue(name));
            WaitForPlayer(name);
            return name;
        }

        /// <summary>
        /// The registration's block initializes the player; the platform's name list, which the
        /// name update timer and the service's lists read, is cached for ten blocks.
        /// </summary>
        void WaitForPlayer(string name)
        {
            // Returns the name, which ends the polling, only when the inventory is initialized,
            // the name is listed and at least one recipe object exists.
            MineUntil(() => host.State.CurrentPlayerInventory?.IsInitialized == true && Service.LocalNames.Any(n => n.name == name) && Service.RecipesGO.Count > 0 ? name : null);
        }

        /// <summary>
        /// Selects alice by text rather than by a LocalNames entry, and waits through Relisted.
        /// </summary>
        void SelectAlice() => Relisted(() => host.Run<EldeViaClient::SetSelectedNameAction>(a => a.NameAsText = new StringValue("p/alice")));

        /// <summary>Selecting a name rebuilds the service's lists half a second later, then fires GameReady again.</summary>
        void Relisted(Action select)
        {
            // Counting GameReady events before the call means any newer event ends the wait,
            // however many earlier ones there were.
            var ready = host.Events.Count(e => e.Key == "GameReady");
            select();
            host.RunUntil(() => host.Events.Count(e => e.Key == "GameReady") > ready);
        }

        void AssertListsOf(string name)
        {
            Assert.Equal(name, host.State.CurrentPlayer.Name);
            var inventory = host.State.CurrentPlayerInventory;
            // Ids are sorted on both sides, so the order of the service's GameObjects does not
            // matter.
            Assert.Equal(inventory.GetFighters().Select(f => f.Id).OrderBy(i => i), Service.TreatsGO.Select(Held<Fighter>).Select(f => f.Id).OrderBy(i => i));
            Assert.Equal(inventory.GetRecipies().Select(f => f.Id).OrderBy(i => i), Service.RecipesGO.Select(Held<RecipeInstance>).Select(f => f.Id).OrderBy(i => i));
            Assert.Equal(inventory.GetCandy().Select(f => f.Id).OrderBy(i => i), Service.CandyGO.Select(Held<CandyInstance>).Select(f => f.Id).OrderBy(i => i));
            // Every candy object must belong to the selected name, not to the previous player.
            Assert.All(Service.CandyGO.Select(Held<CandyInstance>), c => Assert.Equal(name, c.InventoryId));
        }

        /// <summary>
        /// Checks the result before each block, so an already met condition costs no block. With
        /// blocks = 30 at most 30 blocks are mined, and a result that appears only after the last
        /// one is not seen.
        /// </summary>
        T MineUntil<T>(Func<T> result, int blocks = 30) where T : class
        {
            for (var i = 0; i < blocks; i++)
            {
                var value = result();
                if (value != null) return value;
                host.Mine();
            }
            // Reaching this point means the result was still null after every check.
            throw new TimeoutException($"Not reached in {blocks} blocks");
        }

        bool NameExists(string name) => Check<AccountNameExistsCondition>(c => c.accountName = new StringValue(name));

        /// <summary>
        /// The explicit cast throws if the holder's Object is of another type.
        /// </summary>
        static T Held<T>(GameObject holder) where T : class => (T)holder.GetComponent<EldeViaClient::ObjectHolderComponent>().Object;

        int TotalCandy() => host.State.CurrentPlayerInventory.GetCandy().Sum(c => c.Amount);

        /// <summary>
        /// Counts only alice's rows for this goody whose DeletedHeight is 0.
        /// </summary>
        static int OwnedGoodies(Goody goody) => StorageService.PersistentStorage.Table<OwnedGoody>().Count(g => g.InventoryId == "p/alice" && g.GoodyId == goody.Id && g.DeletedHeight == 0);

        static TreatfighterPlayerInventory PersistentInventory(string name) => StorageService.Single<TreatfighterPlayerInventory>(name, forcePersistent: true);
    }
}
