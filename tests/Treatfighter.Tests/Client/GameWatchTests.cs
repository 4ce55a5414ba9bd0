/*
 * Each test builds a client trigger or condition through the ClientJobs helpers, changes the chain
 * by mining, confirming or sending commands, and then checks that the watcher fired or that the
 * client's global values changed. Every test in the "Client host" collection shares one
 * ClientHost, so its node, chain and event list carry over from earlier tests. For that reason the
 * tests compare counts taken before and after a step, and restore any value they change on chain.
 * AsAdmin registers g/tftr only when it is neither listed nor pending, so the tests can use it in
 * any order.
 */
extern alias EldeViaClient;

using System.Collections.Generic;
using System.Linq;
using ChimaeraPlatform;
using ChimaeraPlatform.Interfaces;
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
    /// The client's triggers and conditions that watch the game, each fired by what it watches:
    /// blocks, cooking, balances, command errors and what the admin name sets on chain.
    /// </summary>
    [Collection("Client host")]
    public class GameWatchTests : ClientJobs
    {
        /// <summary>
        /// The collection fixture hands the shared host to the base class, so every test runs
        /// against the same node and client.
        /// </summary>
        public GameWatchTests(ClientHost host) : base(host) { }

        [Fact]
        public void EachBlockFiresOnBlockAndTheServiceListsFollowTheState()
        {
            var fired = 0;
            Listen<EldeViaClient::NewBlockTrigger>(onFire: on => fired++);
            // The host's event list keeps the OnBlock events of earlier tests, so the test counts
            // from here and compares only the difference.
            var events = host.Events.Count(e => e.Key == "OnBlock");
            host.Mine();
            Assert.True(fired > 0);
            // Each OnBlock event since the count should match exactly one firing of the trigger.
            Assert.Equal(host.Events.Count(e => e.Key == "OnBlock") - events, fired);
            // The data of the latest OnBlock event is the block itself, and its height must equal
            // the node's block count.
            Assert.Equal(host.Node.GetBlockCount(), ((BitcoinWrapper.Data.Block)host.Events.Last(e => e.Key == "OnBlock").Value).Height);

            // Keys sorts the rows by type name and id, so each list of GameObjects only has to
            // hold the same rows as the state, in any order.
            Assert.Equal(Keys(host.State.OpenTournaments), Keys(Tournaments(Game.OpenTournamentsGO)));
            Assert.Equal(Keys(host.State.CurrentPlayerInterestingTournaments), Keys(Tournaments(Game.MyTournamentsGO)));
            Assert.Equal(Keys(host.State.OpenExpeditions), Keys(Held<object>(Game.OpenExpeditionsGO)));
            Assert.Equal(Keys(host.State.CurrentPlayerExpeditions), Keys(Held<object>(Game.MyExpeditionsGO)));
            Assert.Equal(Keys(host.State.FightersForSale), Keys(Held<object>(Game.FightersForSaleGO)));
            Assert.Equal(Keys(host.State.CurrentPlayerFightersForSale), Keys(Held<object>(Game.MyFightersForSaleGO)));
        }

        [Fact]
        public void CookingThatIsDoneFiresItsTriggerUntilClaimed()
        {
            AsPlayers(() =>
            {
                NewPlayer("chef");
                // The trigger is created before cooking starts, so it must stay quiet until the
                // recipe's stored state becomes Cooked.
                var done = Listen<HasCompletedCookingTrigger>();
                var recipe = Cook();
                Assert.False(done.Triggered);
                MineUntil(() => StorageService.Single<RecipeInstance>(recipe.Id).State == ActivityState.Cooked);
                Assert.True(done.Triggered);
                Claim(recipe);
                // Once the recipe is claimed, the trigger stops reporting, even though the recipe
                // did finish.
                Assert.False(done.Triggered);
            });
        }

        [Fact]
        public void CrystalAndChiTriggersFollowTheBalances()
        {
            var bundle = StorageService.Single<CrystalBundle>(1);
            // The target is the current crystals plus one bundle, so it is reached only by the
            // purchase below. For example, 5 crystals and a bundle of 10 give a target of 15.
            var target = host.State.CurrentPlayerInventory.Crystals + bundle.Quantity;
            var enough = Listen<CrystalsTrigger>(t =>
            {
                t.comparisonType = ComparisonType.GreaterThanOrEqualTo;
                t.comparison = new FloatValue(target);
            });
            var chi = Listen<CHITrigger>(t =>
            {
                t.comparisonType = ComparisonType.InRange;
                // The comparison is the node's balance when the test starts, with a range of 0.01,
                // so the trigger holds only while the client's CHI stays near that balance.
                t.comparison = new FloatValue((float)host.Node.GetBalance());
                t.range = new FloatValue(0.01f);
            });
            host.RunUntil(() => chi.Triggered); // once the balance has been polled
            Assert.False(enough.Triggered);
            Assert.False(EnoughCrystals(target));

            BuyCrystals(1);
            // The purchase raises the crystals in the client's inventory before anything is mined,
            // so the trigger and the condition both hold at once.
            Assert.True(enough.Triggered);
            Assert.True(EnoughCrystals(target));
            host.Confirm(); // pays the bundle's CHI
            // Once the payment is mined the balance moves out of range, and the trigger must drop
            // within ten seconds.
            host.RunUntil(() => !chi.Triggered, 10);
        }

        /// <summary>
        /// Checks the same threshold through the condition that the trigger above watches.
        /// </summary>
        bool EnoughCrystals(int target) => Check<CrystalsCondition>(c =>
        {
            c.comparisonType = ComparisonType.GreaterThanOrEqualTo;
            c.comparisonValue = new IntegerValue(target);
        });

        [Fact]
        public void ARefusedCommandFiresTheCommandErrorTrigger()
        {
            var errors = 0;
            Listen<EldeViaClient::CommandErrorTrigger>(onFire: on => errors++);
            host.Run<EldeViaClient::EnterTournamentAction>(a =>
            {
                a.tournament = new EldeViaClient::TournamentValue { value = host.State.OpenTournaments.OfType<TournamentBlueprint>().First() };
                // The empty list breaks the team size rule, so the node side refuses the command.
                a.fighters = new EldeViaClient::FighterListValue { value = new List<Fighter>() }; // a team is one fighter
            });
            host.RunUntil(() => errors > 0);
            // The client writes the refused command's name and message into global values, which
            // are read as strings here.
            Assert.Equal("Enter Tournament", Global("LastErrorCommand"));
            Assert.Contains("Incorrect number of fighters", Global("LastErrorMessage"));
        }

        [Fact]
        public void AnAdminMessageFiresTheAdminMessageTrigger()
        {
            AsAdmin(() =>
            {
                var messages = 0;
                Listen<EldeViaClient::AdminMessageTrigger>(onFire: on => messages++);
                Chimaera.SendAdminMessage("The kitchen closes at noon.");
                // Sending only queues the message, so nothing fires until the name update is
                // mined.
                Assert.Equal(0, messages);
                host.Confirm();
                host.RunUntil(() => messages > 0);
                Assert.Equal("The kitchen closes at noon.", Global("AdminMessage"));
            });
        }

        [Fact]
        public void TheMinimumGameVersionSetOnChainGatesTheGame()
        {
            AsAdmin(() =>
            {
                // The current minimum is saved so it can be restored for the later tests in the
                // collection.
                var minimum = host.State.MinimumRequiredGameVersion;
                Assert.True(Check<EldeViaClient::MeetsMinimumGameVersionCondition>());
                // One above the client's own version puts the client below the minimum, so the
                // condition must fail.
                Chimaera.SetMinimumGameVersion(host.State.GameVersion + 1);
                host.Confirm();
                Assert.False(Check<EldeViaClient::MeetsMinimumGameVersionCondition>());
                Chimaera.SetMinimumGameVersion(minimum);
                host.Confirm();
                Assert.True(Check<EldeViaClient::MeetsMinimumGameVersionCondition>());
            });
        }

        /// <summary>Runs the body with the admin name g/tftr selected, registering it first if it is new.</summary>
        void AsAdmin(System.Action body) => AsPlayers(() =>
        {
            // Name lists from the node are JSON arrays of entries, each with a "name" field.
            bool Named(Newtonsoft.Json.Linq.JArray names) => names.Any(n => (string)n["name"] == "g/tftr");
            if (!Named(host.Node.NameList()))
            {
                // A registration still pending from an earlier test is not sent a second time.
                if (!Named(host.Node.NamePending())) host.State.RegisterGameAdmin("tftr");
                Registered("g/tftr");
            }
            Select("g/tftr");
            body();
        });

        /// <summary>
        /// Reads a named global of the client as a string.
        /// </summary>
        static string Global(string name) => (string)ValueHolder.Globals[name].GetGenericValue(new CATContext());

        /// <summary>
        /// Maps each listed tournament GameObject to the tournament it shows.
        /// </summary>
        static IEnumerable<object> Tournaments(List<GameObject> list) => list.Select(go => (object)go.GetComponent<EldeViaClient::TournamentComponent>().Tournament);

        /// <summary>
        /// Maps each listed GameObject to the object it holds.
        /// </summary>
        static IEnumerable<T> Held<T>(List<GameObject> list) => list.Select(go => (T)go.GetComponent<EldeViaClient::ObjectHolderComponent>().Object);

        /// <summary>Rows by type and id, in order: a blueprint and an instance may share an id.</summary>
        static List<string> Keys<T>(IEnumerable<T> rows) => rows.Select(r => r.GetType().Name + ((IStorable)r).GetId()).OrderBy(k => k).ToList();
    }
}
