/*
 * These tests drive the real platform and game against the local node from the Platform harness.
 * Each builds a Platform, starts it with or without registering alice, then acts through the
 * static Chimaera API, Command.Submit, StorageService or raw node calls. Finally it mines or
 * confirms and asserts on stored rows, game state or raised events. Chimaera and its events are
 * static and shared by every test, so each handler a test adds is removed in a finally block, and
 * Platform.Dispose resets the static caches before the next test meets a new node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ChimaeraPlatform;
using ChimaeraPlatform.Internal;
using ChimaeraPlatform.Models;
using ChimaeraPlatform.Storage;
using Newtonsoft.Json.Linq;
using TreatFighterCalculator.Models;
using Treatfighter.Commands;
using Treatfighter.Models;
using Xunit;

namespace Treatfighter.Tests
{
    public class PlatformTests
    {
        /// <summary>Registers the game's own name, which gets every administrative role, and selects it.</summary>
        static void BecomeAdmin(Platform p)
        {
            // Registering g/tftr and then mining 11 blocks matches Platform.Register: one block
            // for the registration and ten more so the cached name list picks the name up before
            // its roles are checked.
            p.State.RegisterGameAdmin("tftr");
            p.Mine(11);
            Assert.True(StorageService.Single<ChimaeraPlayer>("g/tftr").HasRole(PlayerRoles.RoleAdmin));
        }

        /// <summary>
        /// Reads the stored inventory for any name, not only the selected player's. A pending row
        /// is returned when one exists, so the value can include commands not yet mined.
        /// </summary>
        static int Crystals(string player) => StorageService.Single<TreatfighterPlayerInventory>(player).Crystals;

        [Fact]
        public void StartSyncsAndRegistersThePlayer()
        {
            using (var p = new Platform().StartWithPlayer("alice"))
            {
                // The selected name carries the p/ prefix, while GetNameExists is asked with the
                // bare name.
                Assert.Equal("p/alice", Chimaera.GetSelectedName());
                Assert.Equal(p.Node.GetBlockCount(), Chimaera.CurrentBlockHeight);
                Assert.True(p.State.CurrentPlayerInventory.IsInitialized);
                Assert.True(Chimaera.GetNameExists("alice"));
                Assert.False(Chimaera.GetNameExists("nobody"));
                Assert.Equal(new[] { "p/alice" }, Chimaera.GetLocalNames().Select(n => n.Name));
            }
        }

        [Fact]
        public void StartCatchesUpALongChainInOneLargeSync()
        {
            using (var p = new Platform())
            {
                // These 20 blocks are mined before Start, so the platform must catch up during
                // Start; the handlers are attached first for that reason.
                p.Node.Mine(20);
                var events = new List<string>();
                Action start = () => events.Add("start"), end = () => events.Add("end");
                Chimaera.OnLargeSyncStart += start;
                Chimaera.OnLargeSyncEnd += end;
                try
                {
                    p.Start();
                    Assert.Equal(p.Node.GetBlockCount(), Chimaera.CurrentBlockHeight);
                    Assert.Equal(new[] { "start", "end" }, events);
                }
                finally
                {
                    Chimaera.OnLargeSyncStart -= start;
                    Chimaera.OnLargeSyncEnd -= end;
                }
            }
        }

        [Fact]
        public void SelectingANameCreatesItsPlayer()
        {
            using (var p = new Platform().Start())
            {
                var created = new List<string>();
                ChimaeraNameDelegate onCreated = player => created.Add(player.Id);
                Chimaera.OnPlayerCreated += onCreated;
                try
                {
                    // A bare name becomes p/bob, while g/tftr is kept as given; each selection
                    // raises OnPlayerCreated once, in order.
                    Chimaera.SetSelectedName("bob");
                    Chimaera.SetSelectedName("g/tftr");
                }
                finally { Chimaera.OnPlayerCreated -= onCreated; }
                Assert.Equal(new[] { "p/bob", "g/tftr" }, created);
                Assert.Equal("g/tftr", Chimaera.GetSelectedName());
            }
        }

        [Fact]
        public void TheNameUpdateTimerSendsACommandWithItsPaymentAndTheBlockAppliesIt()
        {
            // A one-second interval lets the real name update timer send the command, instead of
            // Platform.Confirm doing it.
            using (var p = new Platform(nameUpdateInterval: 1).StartWithPlayer("alice"))
            {
                var bundle = StorageService.Single<CrystalBundle>(1);
                bundle.Purchase();
                // The purchase applies at once to the current player's inventory. The stored count
                // includes the bundle only while that inventory is a pending row.
                Assert.Equal(bundle.Quantity, p.State.CurrentPlayerInventory.Crystals);
                Assert.Equal(0, Crystals("p/alice") - (p.State.CurrentPlayerInventory.IsPending ? bundle.Quantity : 0));

                // Waits until the timer's name update sits unmined at the node.
                p.RunUntil(() => p.Node.NamePending().Count > 0);
                var payee = p.State.GetConfigurationValue<string>("WalletAddress");
                // Mine returns the new block hashes; with one block, index 0 is it. The block's
                // last transaction must pay exactly the bundle's CHI cost to the configured wallet
                // address.
                var tx = p.Node.GetBlock(p.Node.Mine(1)[0])["tx"].Last;
                Assert.Contains(tx["vout"], o => (decimal)o["value"] == bundle.CHICost && o["scriptPubKey"]["addresses"].Values<string>().Contains(payee));
                // Processing the mined block turns the purchase persistent and leaves nothing
                // queued.
                p.Sync();
                Assert.Equal(bundle.Quantity, Crystals("p/alice"));
                Assert.Equal(0, Chimaera.PendingCommandCount);
            }
        }

        [Fact]
        public void APurchaseWithoutItsPaymentIsRefused()
        {
            using (var p = new Platform().StartWithPlayer("alice"))
            {
                // Writing the command straight to the node bypasses the client, so the name update
                // carries no payment output and the block credits nothing.
                p.Node.NameUpdate("p/alice", Platform.ValueFor(new Command(TreatfighterCommand.PurchaseCrystals, 1)));
                p.Mine();
                Assert.Equal(0, Crystals("p/alice"));
            }
        }

        [Fact]
        public void CommandsAreBatchedUnderTheLengthCap()
        {
            using (var p = new Platform().StartWithPlayer("alice"))
            {
                BecomeAdmin(p);
                var received = new List<string>();
                Action<string> onMessage = m => received.Add(m);
                Chimaera.OnAdminMessageReceived += onMessage;
                try
                {
                    // Eight messages of 401 characters each, 3208 in all, cannot share one value
                    // capped at 1800. The first value must hold some but not all of them, and
                    // later confirms deliver the rest in issue order.
                    var messages = Enumerable.Range(0, 8).Select(i => i + new string('x', 400)).ToList();
                    messages.ForEach(Chimaera.IssueAdminMessage);
                    var update = CommandBuilder.GetValueForNameUpdate("g/tftr");
                    Assert.InRange(update.value.Length, 1, 1800);
                    p.Confirm();
                    Assert.InRange(received.Count, 1, 7);
                    // At most eight more rounds are allowed; the loop stops as soon as every
                    // message has arrived.
                    for (var i = 0; i < 8 && received.Count < messages.Count; i++) p.Confirm();
                    Assert.Equal(messages, received);
                }
                finally { Chimaera.OnAdminMessageReceived -= onMessage; }
            }
        }

        [Fact]
        public void AnOversizedCommandTravelsInPartsAndRunsWhenJoined()
        {
            using (var p = new Platform().StartWithPlayer("alice"))
            {
                BecomeAdmin(p);
                var received = new List<string>();
                Action<string> onMessage = m => received.Add(m);
                Chimaera.OnAdminMessageReceived += onMessage;
                try
                {
                    // The quotes add escape characters when serialized, so the command's length
                    // grows beyond the raw 4000-odd characters.
                    var message = "\"quoted\" " + new string('y', 4000);
                    Chimaera.IssueAdminMessage(message);
                    var storedParts = 0;
                    // Records the most PartialCommand rows stored after any confirm. Two must be
                    // held while waiting for the rest, and none may remain once the joined command
                    // has run.
                    for (var i = 0; i < 6 && received.Count == 0; i++)
                    {
                        p.Confirm();
                        storedParts = Math.Max(storedParts, StorageService.Load<PartialCommand>().Count());
                    }
                    Assert.Equal(2, storedParts);
                    Assert.Equal(new[] { message }, received);
                    Assert.Empty(StorageService.Load<PartialCommand>());
                }
                finally { Chimaera.OnAdminMessageReceived -= onMessage; }
            }
        }

        [Fact]
        public void AnotherWalletsUpdateRunsPendingWhenItsTransactionIsAnnounced()
        {
            using (var p = new Platform().StartWithPlayer("alice"))
            {
                // This block is mined to the bob wallet so that wallet can pay for its own name
                // registration.
                p.Node.Mine(1, "bob");
                p.Sync();
                p.Node.NameRegister("p/bob", Platform.ValueFor(new Command(TreatfighterCommand.InitializePlayer, 1)), "bob");
                // The registration is only announced, not mined, so the inventory can exist only
                // as a pending row; the persistent lookup below confirms that.
                p.RunUntil(() => StorageService.Single<TreatfighterPlayerInventory>("p/bob")?.IsInitialized == true);
                Assert.Null(StorageService.Single<TreatfighterPlayerInventory>("p/bob", forcePersistent: true));
                p.Mine();
                Assert.True(StorageService.Single<TreatfighterPlayerInventory>("p/bob", forcePersistent: true).IsInitialized);
            }
        }

        [Fact]
        public void AForkRewindsToTheCommonBlockAndAppliesTheNewBranch()
        {
            using (var p = new Platform().StartWithPlayer("alice"))
            {
                StorageService.Single<CrystalBundle>(1).Purchase();
                p.Confirm();
                // The height of the block that applied the purchase, since Confirm mines and syncs
                // exactly one block.
                var height = Chimaera.CurrentBlockHeight;
                Assert.Equal(10, Crystals("p/alice"));

                int? crystalsAfterRewind = null;
                Action onReorganized = () => crystalsAfterRewind = Crystals("p/alice");
                Chimaera.OnReorganizationDidComplete += onReorganized;
                try
                {
                    // Invalidating that block leaves the node at height - 1; two new blocks reach
                    // height + 1, past the old tip, so the node switches branches.
                    p.Node.InvalidateBlock(p.Node.GetBlockHash(height));
                    p.Node.Mine(2);
                    // The handler reads crystals right after the rewind, before the new branch
                    // adds anything; RunUntil also waits for transport to finish.
                    p.RunUntil(() => crystalsAfterRewind != null && !Chimaera.IsTransporting);
                }
                finally { Chimaera.OnReorganizationDidComplete -= onReorganized; }

                Assert.Equal(0, crystalsAfterRewind);
                Assert.Equal(height - 1, StorageService.Single<PersistentGameState>(1).LastProcessedBlockHeight);
                // The test expects the purchase to be applied again once another block is mined,
                // and the stored hash at that height to be the new branch's.
                p.Mine();
                Assert.Equal(10, Crystals("p/alice"));
                Assert.Equal(p.Node.GetBlockHash(height), StorageService.Single<ProcessedBlock>(height).Hash);
            }
        }

        [Theory]
        [InlineData(3, true)]
        [InlineData(0, false)]
        public void AForkBelowTheRetainedHistoryRebuildsTheDatabaseUnlessAllHistoryIsRetained(int retainedHistoryLength, bool rebuilt)
        {
            // Retaining 3 blocks forces a rebuild on a deep fork, while 0 retains all history and
            // rewinds in place.
            using (var p = new Platform(retainedHistoryLength).StartWithPlayer("alice"))
            {
                StorageService.Single<CrystalBundle>(1).Purchase();
                p.Confirm();
                var height = Chimaera.CurrentBlockHeight;
                // The tip becomes height + 5. Invalidating the purchase block rewinds to height -
                // 1, six blocks back, deeper than 3 retained blocks.
                p.Mine(5);

                var reorganized = false;
                Action onReorganized = () => reorganized = true;
                Chimaera.OnReorganizationDidComplete += onReorganized;
                try
                {
                    p.Node.InvalidateBlock(p.Node.GetBlockHash(height));
                    // Eight blocks take the new branch to height + 7, longer than the old tip at
                    // height + 5.
                    p.Node.Mine(8);
                    p.RunUntil(() => reorganized && !Chimaera.IsTransporting);
                }
                finally { Chimaera.OnReorganizationDidComplete -= onReorganized; }

                // Whichever path runs, the selected name and alice's ten crystals must survive
                // once one more block is mined.
                Assert.Equal(rebuilt, p.Log.Lines.Any(l => l.Contains("Database rebuild required")));
                p.Mine();
                Assert.Equal("p/alice", Chimaera.GetSelectedName());
                Assert.Equal(10, Crystals("p/alice"));
            }
        }

        [Fact]
        public void ATransporterWalksBackABlockAtATimeAndANewStartEndsItsWalk()
        {
            using (var p = new Platform().Start())
            {
                var tip = Chimaera.CurrentBlockHeight;
                var transporter = new BlockTransporter();
                transporter.Initialize(Chimaera.GetBlock(tip).Hash);
                var heights = new List<int>();
                // A walk from tip to tip - 3 reports every height it stands on, the starting tip
                // included, so four heights arrive in descending order.
                transporter.TransportTo(Chimaera.GetBlock(tip - 3).Hash, true).OnProgress(t => heights.Add(t.CurrentHeight)).Start();
                p.RunUntil(() => !transporter.IsTransporting);
                Assert.Equal(new[] { tip, tip - 1, tip - 2, tip - 3 }, heights);

                // A walk held up waiting for the node is halted by a new start, which announces its end.
                var ended = 0;
                Action onEnded = () => ended++;
                var release = new ManualResetEventSlim();
                BlockTransporter.OnBlockchainTransportDidComplete += onEnded;
                try
                {
                    // The While predicate blocks on the release event forever, so this walk cannot
                    // finish by itself; Initialize must halt it and raise the completion event
                    // exactly once.
                    transporter.TransportTo(Chimaera.GetBlock(tip).Hash).While(_ => release.Wait(Timeout.Infinite)).Start();
                    transporter.Initialize(Chimaera.GetBlock(tip).Hash);
                    Assert.False(transporter.IsTransporting);
                    Assert.Equal(1, ended);
                }
                finally
                {
                    BlockTransporter.OnBlockchainTransportDidComplete -= onEnded;
                    // Only a halted walk may go on: one left running past its cleanup fails.
                    if (ended > 0) release.Set();
                }
            }
        }

        [Fact]
        public void TheBalanceIsTheWallets()
        {
            using (var p = new Platform().Start())
            {
                decimal? balance = null;
                // The callback sets the balance only once RunUntil has pumped the main context
                // enough for it to run.
                Chimaera.GetCHIBalanceAsync(b => balance = b);
                p.RunUntil(() => balance != null);
                Assert.Equal(p.Node.GetBalance(), balance);
                Assert.Equal(p.Node.GetBalance(), Chimaera.CHIBalance);
                Assert.True(Chimaera.IsWalletRunning);
            }
        }

        [Fact]
        public void AdminMessagesNeedTheContentRole()
        {
            using (var p = new Platform().StartWithPlayer("alice"))
            {
                string received = null;
                Action<string> onMessage = m => received = m;
                Chimaera.OnAdminMessageReceived += onMessage;
                try
                {
                    // Alice holds no content role, so issuing a message must leave the queue count
                    // unchanged.
                    var queued = Chimaera.PendingCommandCount;
                    Chimaera.IssueAdminMessage("from alice");
                    Assert.Equal(queued, Chimaera.PendingCommandCount);
                    BecomeAdmin(p);
                    Chimaera.SendAdminMessage("maintenance tonight");
                    p.Confirm();
                    Assert.Equal("maintenance tonight", received);
                }
                finally { Chimaera.OnAdminMessageReceived -= onMessage; }
            }
        }

        [Fact]
        public void RolesAreGrantedAndRevokedButNotTheRoleAdmin()
        {
            using (var p = new Platform().StartWithPlayer("alice"))
            {
                BecomeAdmin(p);
                // The first grant combines two flags in one change. The second asks for RoleAdmin,
                // which must be refused even though g/tftr holds it.
                Command.Submit(ChimaeraCommand.GrantRole, new RoleChange { Name = "p/alice", Role = PlayerRoles.ContentAdmin | PlayerRoles.ConfigAdmin });
                Command.Submit(ChimaeraCommand.GrantRole, new RoleChange { Name = "p/alice", Role = PlayerRoles.RoleAdmin });
                p.Confirm();
                var alice = StorageService.Single<ChimaeraPlayer>("p/alice");
                Assert.True(alice.HasRole(PlayerRoles.ContentAdmin) && alice.HasRole(PlayerRoles.ConfigAdmin));
                Assert.False(alice.HasRole(PlayerRoles.RoleAdmin));

                Command.Submit(ChimaeraCommand.RevokeRole, new RoleChange { Name = "p/alice", Role = PlayerRoles.ConfigAdmin });
                p.Confirm();
                // After revoking ConfigAdmin, the role flags equal exactly ContentAdmin.
                Assert.Equal(PlayerRoles.ContentAdmin, StorageService.Single<ChimaeraPlayer>("p/alice").Roles);
            }
        }

        [Fact]
        public void ConfigurationUpdatesAndDeletesAreUndoneOnAReverse()
        {
            using (var p = new Platform().StartWithPlayer("alice"))
            {
                BecomeAdmin(p);
                Command.Submit(ChimaeraCommand.UpdateConfigurationValue, new ChimaeraGameConfiguration { GameId = "tftr", Key = "ExchangeListingFee", value = "20", ValueType = ConfigurationValueType.Integer });
                // Both entries share one key, so the list value holds two Guids under
                // StartingGoodies.
                Command.Submit(ChimaeraCommand.UpdateConfigurationListValue, new List<ChimaeraGameConfiguration>
                {
                    new ChimaeraGameConfiguration { GameId = "tftr", Key = "StartingGoodies", value = Guid.NewGuid().ToString() },
                    new ChimaeraGameConfiguration { GameId = "tftr", Key = "StartingGoodies", value = Guid.NewGuid().ToString() },
                });
                p.Confirm();
                // The block holding both configuration changes; the delete lands in a later block.
                var height = Chimaera.CurrentBlockHeight;
                Assert.Equal(20, p.State.ExchangeListingFee);
                Assert.Equal(2, p.State.GetConfigurationValues<Guid>("StartingGoodies").Count());

                Command.Submit(ChimaeraCommand.DeleteConfigurationValue, "ExchangeListingFee");
                p.Confirm();
                Assert.Equal(0, p.State.ExchangeListingFee);

                int? feeAfterRewind = null;
                Action onReorganized = () => feeAfterRewind = p.State.ExchangeListingFee;
                Chimaera.OnReorganizationDidComplete += onReorganized;
                try
                {
                    // Invalidating that block rewinds both the update and the delete. Three blocks
                    // go from height - 1 to height + 2, past the old tip at height + 1. The fee
                    // reads 10 again and the list is empty.
                    p.Node.InvalidateBlock(p.Node.GetBlockHash(height));
                    p.Node.Mine(3);
                    p.RunUntil(() => feeAfterRewind != null && !Chimaera.IsTransporting);
                }
                finally { Chimaera.OnReorganizationDidComplete -= onReorganized; }
                Assert.Equal(10, feeAfterRewind);
                Assert.Empty(p.State.GetConfigurationValues<Guid>("StartingGoodies"));
            }
        }

        [Fact]
        public void OnlyAnAdministratorSetsTheMinimumGameVersion()
        {
            using (var p = new Platform().StartWithPlayer("alice"))
            {
                var queued = Chimaera.PendingCommandCount;
                // Without a role the call queues nothing, as the unchanged count shows; after
                // BecomeAdmin the same call is sent and applied.
                Chimaera.SetMinimumGameVersion(3);
                Assert.Equal(queued, Chimaera.PendingCommandCount);
                BecomeAdmin(p);
                Chimaera.SetMinimumGameVersion(3);
                p.Confirm();
                Assert.Equal(3, p.State.MinimumRequiredGameVersion);
            }
        }

        [Fact]
        public void PendingRowsShadowPersistentOnesUntilThePendingStateIsReset()
        {
            using (var p = new Platform().Start())
            {
                // Inserted while not pending, so this is the persistent row.
                new ChimaeraPlayer { Id = "p/carol" }.Insert();
                // While IsPending is set, the update writes a pending row that shadows the
                // persistent one. Resetting the flag in finally keeps later writes persistent.
                Command.IsPending = true;
                try { StorageService.Single<ChimaeraPlayer>("p/carol").Update(c => c.GrantRole(PlayerRoles.ExchangeAdmin)); }
                finally { Command.IsPending = false; }

                var loaded = StorageService.Load<ChimaeraPlayer>().Single(c => c.Id == "p/carol");
                Assert.True(loaded.IsPending && loaded.HasRole(PlayerRoles.ExchangeAdmin));
                Assert.False(StorageService.Single<ChimaeraPlayer>("p/carol", forcePersistent: true).HasRole(PlayerRoles.ExchangeAdmin));
                // Dropping pending rows exposes the persistent row again, which never had the
                // role.
                StorageService.ResetPending();
                Assert.False(StorageService.Single<ChimaeraPlayer>("p/carol").HasRole(PlayerRoles.ExchangeAdmin));
            }
        }

        [Fact]
        public void SoftDeletedRowsAreHiddenRestoredAndPrunedPastTheRetainedHistory()
        {
            using (var p = new Platform(retainedHistoryLength: 3).Start())
            {
                var carol = new ChimaeraGameConfiguration { Key = "carol", value = "1" }.Insert();
                // Deleting stamps the current height and hides the row from plain lookups, but a
                // load that includes deleted rows still finds it.
                carol.Delete();
                Assert.Equal(Chimaera.CurrentBlockHeight, carol.DeletedHeight);
                Assert.Null(StorageService.Single<ChimaeraGameConfiguration>(carol.Id));
                Assert.Single(StorageService.Load<ChimaeraGameConfiguration>(c => c.Key == "carol", true));
                carol.Restore();
                Assert.NotNull(StorageService.Single<ChimaeraGameConfiguration>(carol.Id));

                // Deleted at height h and keeping 3 blocks, the row survives through h + 3 and is
                // pruned in the block at h + 4.
                carol.Delete();
                p.Mine(3);
                Assert.NotNull(StorageService.Single<ChimaeraGameConfiguration>(carol.Id, includeDeleted: true));
                p.Mine();
                Assert.Null(StorageService.Single<ChimaeraGameConfiguration>(carol.Id, includeDeleted: true));
            }
        }
    }
}
