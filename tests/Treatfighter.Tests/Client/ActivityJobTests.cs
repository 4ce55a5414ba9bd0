/*
 * Tests drive the client's game-service actions through a shared ClientHost and check both storage
 * and the service's GameObject lists. Each action runs through host.Run, and commands that go to
 * the chain are followed by host.Confirm. MineUntil then mines blocks until storage shows the
 * wanted state. ClientJobs supplies the shared steps: registering and selecting players, cooking
 * and claiming a fighter, buying crystals, and starting triggers or checking conditions on
 * GameObjects that Dispose destroys. Every activity test runs inside AsPlayers, so alice is
 * selected again afterwards. The Collection attribute makes xUnit hand every test in the
 * collection the same ClientHost, so storage and the node carry over from one test to the next.
 */
extern alias EldeViaClient;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using ChimaeraPlatform;
using ChimaeraPlatform.Interfaces;
using ChimaeraPlatform.Storage;
using EldeViaClient::EldeVia.CAT;
using EldeViaClient::EldeVia.CAT.Values;
using Treatfighter.Activities;
using Treatfighter.Models;
using TreatFighterCalculator.Models;
using UnityEngine;
using Xunit;

namespace Treatfighter.Tests.Client
{
    /// <summary>
    /// Steps the client's job tests share: players of their own (local names beside alice), a
    /// fighter cooked from a player's starting recipe, crystals, and triggers and conditions set on
    /// GameObjects of their own.
    /// </summary>
    public abstract class ClientJobs : IDisposable
    {
        /// <summary>
        /// The collection's shared host: it runs client actions and frames, confirms commands and
        /// mines blocks on its node.
        /// </summary>
        protected readonly ClientHost host;
        /// <summary>
        /// Every GameObject made by Add, kept so that Dispose can destroy them after the test.
        /// </summary>
        readonly List<GameObject> objects = new List<GameObject>();

        protected ClientJobs(ClientHost host) { this.host = host; }

        /// <summary>
        /// The cast throws if ClientHost.Service holds any other service type.
        /// </summary>
        protected static EldeViaClient::TreatfighterGameService Game => (EldeViaClient::TreatfighterGameService)ClientHost.Service;

        /// <summary>Runs a body that selects other players, and selects alice again after it.</summary>
        protected void AsPlayers(Action body)
        {
            // The finally block selects alice even when an assertion inside the body throws, so
            // the next test on the shared host starts from alice.
            try { body(); }
            finally { Select("alice"); }
        }

        /// <summary>Registers a new local player with the client's route; it stays selected.</summary>
        protected void NewPlayer(string name)
        {
            // The registration stores the name with a "p/" prefix, so "explorer" is waited for as
            // "p/explorer". It is selected only once it is initialized on chain.
            host.Run<EldeViaClient::RegisterNameAction>(a => a.newName = new StringValue(name));
            Registered("p/" + name);
            Select(name);
        }

        /// <summary>Mines a name's registration until the player is initialized on chain and the platform sends its commands.</summary>
        protected void Registered(string name)
        {
            // Frames run until the node lists the name as pending, so mining starts only once the
            // registration exists on the node.
            host.RunUntil(() => host.Node.NamePending().Any(n => (string)n["name"] == name));
            // The platform sends the commands of the wallet's names, which it caches for ten blocks.
            MineUntil(() => Chimaera.GetLocalNames().Any(n => n.Name == name)
                && StorageService.Single<TreatfighterPlayerInventory>(name, forcePersistent: true)?.IsInitialized == true);
        }

        protected void Select(string name)
        {
            host.Run<EldeViaClient::SetSelectedNameAction>(a => a.NameAsText = new StringValue(name));
            // Half a second is the action's own delay; the extra tenth gives the rebuild time to
            // happen before the test reads the lists.
            Wait(0.6); // the action rebuilds the service's lists half a second later
        }

        /// <summary>A new player with the fighter cooked from its starting recipe.</summary>
        protected Fighter NewPlayerWithFighter(string name)
        {
            NewPlayer(name);
            return Claim(Cook());
        }

        protected RecipeInstance Cook()
        {
            // The argument is the storage id of a CrystalBundle, not a count of crystals.
            BuyCrystals(2);
            // First() takes the first recipe of the newly selected player's inventory and throws
            // if it has none.
            var recipe = host.State.CurrentPlayerInventory.GetRecipies().First();
            host.Run<EldeViaClient::CookRecipeAction>(a => a.recipe = new EldeViaClient::RecipeValue { value = recipe });
            host.Confirm();
            return recipe;
        }

        protected Fighter Claim(RecipeInstance recipe)
        {
            // Mines until the stored instance is Resolved. The recipe object passed in is the one
            // read before cooking, so it is read again by id.
            MineUntil(() => StorageService.Single<RecipeInstance>(recipe.Id).State == ActivityState.Resolved);
            // The claim is given the freshly loaded instance, not the stale one held by the
            // caller.
            host.Run<EldeViaClient::ClaimCookedRecipeAction>(a => a.recipe = new EldeViaClient::RecipeInstanceValue { value = StorageService.Single<RecipeInstance>(recipe.Id) });
            BuyCrystals(1); // the claim rides with the next command
            host.Confirm();
            // Single() throws unless the player owns exactly one fighter, which holds for a player
            // made by NewPlayer.
            return host.State.CurrentPlayerFighters.Single();
        }

        protected void BuyCrystals(int bundle) =>
            host.Run<EldeViaClient::PurchaseCrystalsAction>(a => a.bundle = new EldeViaClient::CrystalBundleValue { value = StorageService.Single<CrystalBundle>(bundle) });

        protected void Enter(ITournament tournament, Fighter fighter) =>
            host.Run<EldeViaClient::EnterTournamentAction>(a =>
            {
                a.tournament = new EldeViaClient::TournamentValue { value = tournament };
                a.fighters = new EldeViaClient::FighterListValue { value = new List<Fighter> { fighter } };
            });

        protected void List(Fighter fighter, int price) =>
            host.Run<EldeViaClient::ListFighterForSaleAction>(a =>
            {
                a.fighter = new EldeViaClient::FighterValue { value = fighter };
                a.price = new IntegerValue(price);
                // The listing is given a duration of 0.
                a.duration = new IntegerValue(0);
            });

        /// <summary>Starts a client trigger on a GameObject of its own, as a state would; onFire sees each firing.</summary>
        protected T Listen<T>(Action<T> setUp = null, Action<bool> onFire = null) where T : CATrigger
        {
            // Each trigger gets its own GameObject, recorded for destruction in Dispose.
            var trigger = Add<T>();
            setUp?.Invoke(trigger);
            // The callback receives the trigger, its state and its targets; only the state is
            // passed on to onFire.
            trigger.StartListening(new CATContext(trigger.gameObject), (t, state, targets) => onFire?.Invoke(state));
            return trigger;
        }

        /// <summary>Checks a client condition on a GameObject of its own.</summary>
        protected bool Check<T>(Action<T> setUp = null) where T : CATCondition
        {
            var condition = Add<T>();
            setUp?.Invoke(condition);
            // The condition is checked against an empty list of targets.
            var result = condition.Check(new CATContext(condition.gameObject), new List<GameObject>());
            // The check must report that it was called; its result is then cast to bool, and the
            // cast throws if the result is not a bool.
            Assert.True(result.called);
            return (bool)result.result;
        }

        protected T Add<T>() where T : Component
        {
            // The GameObject is named after the component type, e.g. "FTUEStateCondition".
            var go = new GameObject(typeof(T).Name);
            objects.Add(go);
            return go.AddComponent<T>();
        }

        public void Dispose()
        {
            foreach (var go in objects) UnityEngine.Object.Destroy(go);
            host.Frames(1);
        }

        /// <summary>
        /// The condition is tested before each block, so nothing is mined if it already holds. With
        /// the default 30, at most 30 blocks are mined, and the assertion fails on the 31st test of
        /// a still-false condition.
        /// </summary>
        protected void MineUntil(Func<bool> condition, int blocks = 30)
        {
            for (var i = 0; !condition(); i++)
            {
                Assert.True(i < blocks, "the condition did not hold within " + blocks + " blocks");
                host.Mine();
            }
        }

        /// <summary>Runs frames until both the clock and the game's time have moved on by the given seconds.</summary>
        protected void Wait(double seconds)
        {
            // Both the wall clock and Time.time must pass the given seconds, because game time and
            // real time can advance at different rates across frames. Wait(0.6) returns only when
            // both have moved on by 0.6 seconds.
            var clock = Stopwatch.StartNew();
            var start = Time.time;
            host.RunUntil(() => clock.Elapsed.TotalSeconds >= seconds && Time.time - start >= seconds);
        }

        /// <summary>
        /// Total candy amount plus the number of recipes. Tests compare it before and after a
        /// claim, so any added candy or recipe makes it grow.
        /// </summary>
        protected int Rewards() => host.State.CurrentPlayerInventory.GetCandy().Sum(c => c.Amount) + host.State.CurrentPlayerInventory.GetRecipies().Count();

        /// <summary>
        /// Reads the object each ObjectHolderComponent holds and casts it to T; the cast throws if
        /// a list holds another type.
        /// </summary>
        protected static List<int> Ids<T>(List<GameObject> list, Func<T, int> id) =>
            list.Select(go => id((T)go.GetComponent<EldeViaClient::ObjectHolderComponent>().Object)).ToList();

        protected static List<int> TournamentIds(List<GameObject> list) =>
            list.Select(go => go.GetComponent<EldeViaClient::TournamentComponent>().Tournament.Id).ToList();

        /// <summary>
        /// These lookups read the current stored record by id, so assertions see the chain's latest
        /// state and not the objects the test kept from earlier steps.
        /// </summary>
        protected static Fighter Fighter(int id) => StorageService.Single<Fighter>(id);

        protected static ExpeditionInstance Expedition(int id) => StorageService.Single<ExpeditionInstance>(id);

        protected static TournamentInstance Tournament(int id) => StorageService.Single<TournamentInstance>(id);
    }

    /// <summary>
    /// The client's expedition, tournament, market, tutorial and wallet-settings jobs, run on the
    /// host's setup.
    /// </summary>
    [Collection("Client host")]
    public class ActivityJobTests : ClientJobs
    {
        /// <summary>
        /// xUnit supplies the host from the "Client host" collection, so every test in it shares
        /// one host.
        /// </summary>
        public ActivityJobTests(ClientHost host) : base(host) { }

        [Fact]
        public void AFighterSentOnAnExpeditionComesBackAndItsRewardsAreClaimed()
        {
            AsPlayers(() =>
            {
                var fighter = NewPlayerWithFighter("explorer");
                // The trigger starts before the join, so the test can show it stays unfired until
                // the expedition completes.
                var completed = Listen<HasCompletedExpeditionTrigger>();
                host.Run<EldeViaClient::JoinExpeditionAction>(a =>
                {
                    // The first open expedition is joined with the new player's only fighter.
                    a.expedition = new EldeViaClient::ExpeditionValue { value = host.State.OpenExpeditions.First() };
                    a.fighters = new EldeViaClient::FighterListValue { value = new List<Fighter> { fighter } };
                });
                host.Confirm();
                var expedition = host.State.CurrentPlayerExpeditions.Single();
                // The fighter is read again from storage, since the local fighter object still
                // holds the status it had before the join.
                Assert.Equal(FighterStatus.Expedition, Fighter(fighter.Id).Status);
                Assert.Contains(expedition.Id, Ids<IExpedition>(Game.MyExpeditionsGO, e => e.Id));
                Assert.False(completed.Triggered);

                // Completion needs mined blocks; the trigger fires only once the expedition's
                // stored state is Completed.
                MineUntil(() => Expedition(expedition.Id).State == ActivityState.Completed);
                Assert.True(completed.Triggered);
                // The reward count before the claim is kept, so the claim must raise it.
                var rewards = Rewards();
                host.Run<EldeViaClient::ClaimExpeditionRewardsAction>(a => a.expedition = new EldeViaClient::ExpeditionValue { value = Expedition(expedition.Id) });
                BuyCrystals(1); // the claim rides with the next command
                host.Confirm();
                Assert.Empty(host.State.CurrentPlayerExpeditions);
                Assert.DoesNotContain(expedition.Id, Ids<IExpedition>(Game.MyExpeditionsGO, e => e.Id));
                Assert.Equal(FighterStatus.Available, Fighter(fighter.Id).Status);
                Assert.True(Rewards() > rewards);
                // After the claim the completed expedition is gone, so the trigger no longer
                // reports it.
                Assert.False(completed.Triggered);
            });
        }

        [Fact]
        public void AFighterEntersATournamentAndLeavesIt()
        {
            AsPlayers(() =>
            {
                var fighter = NewPlayerWithFighter("quitter");
                // The crystal count before entry must fall by exactly the tournament's JoinCost.
                var crystals = host.State.CurrentPlayerInventory.Crystals;
                // OfType keeps only the open tournaments that are TournamentBlueprint, and the
                // first of them is entered.
                Enter(host.State.OpenTournaments.OfType<TournamentBlueprint>().First(), fighter);
                host.Confirm();
                var tournament = host.State.CurrentPlayerTournaments.Single();
                Assert.Equal(FighterStatus.Tournament, Fighter(fighter.Id).Status);
                Assert.Equal(crystals - tournament.JoinCost, host.State.CurrentPlayerInventory.Crystals);
                Assert.Contains(tournament.Id, TournamentIds(Game.MyTournamentsGO));

                host.Run<EldeViaClient::LeaveTournamentAction>(a => a.tournament = new EldeViaClient::TournamentValue { value = tournament });
                host.Confirm();
                Assert.Equal(FighterStatus.Available, Fighter(fighter.Id).Status);
                Assert.Empty(host.State.CurrentPlayerTournaments);
                Assert.DoesNotContain(tournament.Id, TournamentIds(Game.MyTournamentsGO));
            });
        }

        [Fact]
        public void TwoTeamsFightATournamentAndItsRewardsAreClaimed()
        {
            AsPlayers(() =>
            {
                var first = NewPlayerWithFighter("contender");
                Enter(host.State.OpenTournaments.OfType<TournamentBlueprint>().First(), first);
                host.Confirm();
                var tournament = host.State.CurrentPlayerTournaments.Single();

                var second = NewPlayerWithFighter("challenger");
                // The second player enters the same tournament the first player is in. With both
                // teams entered, its stored state must be Running.
                Enter(tournament, second);
                host.Confirm();
                Assert.Equal(ActivityState.Running, Tournament(tournament.Id).State);
                // The trigger is started while challenger is selected, so it follows that player's
                // tournaments.
                var completed = Listen<HasCompletedTournamentTrigger>();
                Assert.False(completed.Triggered);

                MineUntil(() => Tournament(tournament.Id).State == ActivityState.Completed);
                Assert.True(completed.Triggered);
                var rewards = Rewards();
                host.Run<EldeViaClient::ClaimTournamentRewardsAction>(a => a.tournament = new EldeViaClient::TournamentValue { value = Tournament(tournament.Id) });
                BuyCrystals(1); // the claim rides with the next command
                host.Confirm();
                // After the claim the tournament is no longer among the player's unclaimed
                // completed tournaments.
                Assert.Empty(host.State.CurrentPlayerUnclaimedCompletedTournaments);
                Assert.True(Rewards() > rewards);
                Assert.False(completed.Triggered);
            });
        }

        [Fact]
        public void AFighterListedForSaleIsWithdrawn()
        {
            AsPlayers(() =>
            {
                var fighter = NewPlayerWithFighter("hesitant");
                // The crystal count before listing; only the exchange listing fee is taken, not
                // the price of 30.
                var crystals = host.State.CurrentPlayerInventory.Crystals;
                List(fighter, 30);
                host.Confirm();
                var listing = host.State.CurrentPlayerFightersForSale.Single();
                Assert.Equal(FighterStatus.Exchange, Fighter(fighter.Id).Status);
                Assert.Equal(crystals - host.State.ExchangeListingFee, host.State.CurrentPlayerInventory.Crystals);
                Assert.Contains(listing.Id, Ids<FighterForSale>(Game.MyFightersForSaleGO, f => f.Id));

                host.Run<EldeViaClient::RemoveFighterFromSaleAction>(a => a.fighter = new EldeViaClient::FighterForSaleValue { value = listing });
                // The list update runs right after the removal, so the listing is already gone
                // from MyFightersForSaleGO before the command is confirmed.
                host.Run<EldeViaClient::UpdateFightersForSale>(a => { });
                Assert.DoesNotContain(listing.Id, Ids<FighterForSale>(Game.MyFightersForSaleGO, f => f.Id));
                host.Confirm();
                Assert.Equal(FighterStatus.Available, Fighter(fighter.Id).Status);
                Assert.Empty(host.State.CurrentPlayerFightersForSale);
                // After the confirmation, the listing is also absent from the market-wide list.
                Assert.DoesNotContain(listing.Id, Ids<FighterForSale>(Game.FightersForSaleGO, f => f.Id));
            });
        }

        [Fact]
        public void AFighterListedByAnotherPlayerIsBought()
        {
            AsPlayers(() =>
            {
                var fighter = NewPlayerWithFighter("seller");
                List(fighter, 20);
                host.Confirm();
                var listing = host.State.CurrentPlayerFightersForSale.Single();
                // The seller's crystals after paying the listing fee; the sale must raise them
                // above this.
                var earnings = host.State.CurrentPlayerInventory.Crystals;

                NewPlayer("buyer");
                // The buyer buys bundle 2 before paying the listed price of 20.
                BuyCrystals(2);
                Assert.Contains(listing.Id, Ids<FighterForSale>(Game.FightersForSaleGO, f => f.Id));
                var crystals = host.State.CurrentPlayerInventory.Crystals;
                host.Run<EldeViaClient::PurchaseFighterAction>(a => a.fighterForSale = new EldeViaClient::FighterForSaleValue { value = listing });
                host.Confirm();
                // Ownership moves to the buyer's registered name, which carries the "p/" prefix.
                Assert.Equal("p/buyer", Fighter(fighter.Id).InventoryId);
                Assert.Equal(FighterStatus.Available, Fighter(fighter.Id).Status);
                // Exactly the listing price is taken from the buyer.
                Assert.Equal(crystals - listing.Price, host.State.CurrentPlayerInventory.Crystals);
                Assert.DoesNotContain(listing.Id, Ids<FighterForSale>(Game.FightersForSaleGO, f => f.Id));

                Select("seller");
                // The sale has already happened when this trigger starts, and it reports Triggered
                // straight away.
                var sold = Listen<HasSoldFighter>();
                Assert.True(sold.Triggered);
                Assert.True(host.State.CurrentPlayerInventory.Crystals > earnings);
            });
        }

        [Fact]
        public void TheTutorialStateIsResetAdvancedAndSkipped()
        {
            AsPlayers(() =>
            {
                NewPlayerWithFighter("learner"); // one fighter and no candy left: the reset's stage is JoinFirstExpedition
                // The trigger is set to fire while the tutorial stage equals JoinFirstExpedition.
                var atStage = Listen<FTUEStateTrigger>(t =>
                {
                    t.comparison = new EldeViaClient::FTUEStateValue { value = FTUEState.JoinFirstExpedition };
                    t.comparisonType = ComparisonType.Equal;
                });
                Assert.False(atStage.Triggered);

                // The reset changes the service's stage at once, with no confirmation or mining,
                // and the trigger fires.
                host.Run<ResetFTUEStateAction>(a => { });
                Assert.Equal(FTUEState.JoinFirstExpedition, Game.FTUEState);
                Assert.True(atStage.Triggered);
                // Advancing moves the stage to FirstExpeditionPending; the Equal trigger stops
                // reporting once the stage differs.
                host.Run<AdvanceFTUEStateAction>(a => { });
                Assert.Equal(FTUEState.FirstExpeditionPending, Game.FTUEState);
                Assert.False(atStage.Triggered);
                // The condition holds because FirstExpeditionPending compares greater than
                // JoinFirstExpedition.
                Assert.True(Check<FTUEStateCondition>(c =>
                {
                    c.comparisonValue = new EldeViaClient::FTUEStateValue { value = FTUEState.JoinFirstExpedition };
                    c.comparisonType = ComparisonType.GreaterThan;
                }));
                BuyCrystals(1); // the tutorial steps ride with the next command
                host.Confirm();
                // The stored inventory is read with forcePersistent, so it shows the stage that
                // was confirmed on chain.
                Assert.Equal(FTUEState.FirstExpeditionPending, StorageService.Single<TreatfighterPlayerInventory>("p/learner", forcePersistent: true).FTUEState);

                // Skipping sets Completed both in the stored inventory and in the service.
                host.Run<SkipFTUEAction>(a => { });
                BuyCrystals(1);
                host.Confirm();
                Assert.Equal(FTUEState.Completed, StorageService.Single<TreatfighterPlayerInventory>("p/learner", forcePersistent: true).FTUEState);
                Assert.Equal(FTUEState.Completed, Game.FTUEState);

                host.Run<ResetFTUEStateAction>(a => { }); // the player is ahead of what it owns: the reset lowers the stage
                BuyCrystals(1);
                host.Confirm();
                Assert.Equal(FTUEState.JoinFirstExpedition, StorageService.Single<TreatfighterPlayerInventory>("p/learner", forcePersistent: true).FTUEState);
            });
        }

        [Fact]
        public void WalletSettingsAreSavedAndLoaded()
        {
            // The current settings are kept so the finally block can restore them. The cookie path
            // points to the file "node" in the host's folder.
            var settings = Game.walletSettings;
            string user = settings.username, password = settings.password, url = settings.host, cookie = System.IO.Path.Combine(host.Folder, "node");
            try
            {
                // With the wrong password the wallet cannot be reached, so reading CHIBalance
                // throws.
                Save(false, null, user, "wrong", url);
                Assert.ThrowsAny<Exception>(() => Chimaera.CHIBalance);
                Save(true, cookie, null, null, null); // the node's cookie file lets the wallet in
                // With the cookie the balance matches the node's own.
                Assert.Equal(host.Node.GetBalance(), Chimaera.CHIBalance);

                // host.Run returns the action, and its value fields are read through a context on
                // the action's GameObject.
                var loaded = host.Run<EldeViaClient::LoadWalletSettingsAction>(a => { });
                var context = new CATContext(loaded.gameObject);
                Assert.True(loaded.cookieToggled.GetValue(context));
                // The cookie save passed null for user, password and URL, yet the load returns
                // user, "wrong" and url from the first save. So null fields left the earlier
                // values in place.
                Assert.Equal(new[] { cookie, user, "wrong", url },
                    new[] { loaded.newCookiePath, loaded.newUsername, loaded.newPassword, loaded.newHostUrl }.Select(v => v.GetValue(context)));
            }
            finally { Save(false, null, user, password, url); }
            // This is reached only when the try block succeeded, and it shows the restored
            // settings work again.
            Assert.Equal(host.Node.GetBalance(), Chimaera.CHIBalance);
        }

        /// <summary>
        /// Each argument is wrapped in a value object; null strings are passed into StringValue as
        /// they are.
        /// </summary>
        void Save(bool useCookie, string cookiePath, string user, string password, string url) =>
            host.Run<EldeViaClient::SaveWalletSettingsAction>(a =>
            {
                a.cookieToggled = new BoolValue(useCookie);
                a.newCookiePath = new StringValue(cookiePath);
                a.newUsername = new StringValue(user);
                a.newPassword = new StringValue(password);
                a.newHostUrl = new StringValue(url);
            });
    }
}
