/*
 * Hooks the Treatfighter game into the Chimaera platform by overriding its lifecycle, storage and
 * block-processing callbacks. Start builds the shared game state and subscribes to the
 * transport-complete and player-created events, and Stop clears that state and unsubscribes, so
 * the two must be paired. The storage overrides run against one SQLite connection: they create the
 * tables, seed reference rows and configuration values, insert pending sequences, and prune
 * instance tables by block height. For each block, ProcessActivities resolves activities, delists
 * expired fighter listings and stores a database hash every tenth block; ReverseActivities undoes
 * the same steps in the opposite order. Player inventories are created through
 * GuaranteeInventoryExists, which holds back writes while blocks are transported and queues an
 * initialize command for the selected local player.
 */
using System;
using System.Linq;
using ChimaeraPlatform;
using Treatfighter.Activities;
using Treatfighter.Models;
using BitcoinWrapper.Data;
using System.Diagnostics;
using System.Windows.Forms;
using Treatfighter.Interfaces;
using ChimaeraPlatform.Storage;
using ChimaeraPlatform.Internal;
using ChimaeraPlatform.Models;
using Treatfighter.Commands;
using Treatfighter.Utilities;
using TreatFighterCalculator.Models;
using SQLite;

namespace Treatfighter
{
    /// <summary>
    /// Game entry point whose State is a TreatfighterGameState. The platform calls Start, the
    /// storage hooks and the per-block Process/Reverse methods, and Stop; everything here reads and
    /// writes the shared State and the static StorageService.
    /// </summary>
    public sealed class TreatfighterGame : ChimaeraGame<TreatfighterGameState>
    {
        /// <summary>
        /// Static copy of the instance State, for code that has no game instance. Start assigns it
        /// the same object as State and Stop resets it to null, so it is null before the first
        /// Start and again after each Stop.
        /// </summary>
        internal static TreatfighterGameState StateInternal { get; private set; }

        /// <summary>
        /// willTransport tells whether blocks are about to be transported. If they are, player
        /// initialization waits for the transport-complete event; if not, it runs at once when
        /// there is a current player.
        /// </summary>
        public override void Start(bool willTransport)
        {
            // The base Start runs before anything here, so the platform is set up before this game
            // builds its state and subscribes to platform events.
            base.Start(willTransport);

            // A fresh state object on each Start, stored in both the instance property and the
            // static mirror so that they always point at the same object until Stop.
            StateInternal = State = new TreatfighterGameState();

            // After a blockchain transport completes, the local player's inventory is checked
            // again and an initialize command is sent if needed. The player-created event makes
            // sure an inventory row exists for each new player.
            BlockTransporter.OnBlockchainTransportDidComplete += EnsurePlayerIsInitialized;
            Chimaera.OnPlayerCreated += HandleOnPlayerCreated;
            // With transport pending, the subscription above handles initialization, so calling it
            // here as well would only duplicate the work. A null CurrentPlayer means no local
            // player exists yet, and the player-created event covers that case later.
            if (!willTransport && State.CurrentPlayer != null) EnsurePlayerIsInitialized();
        }

        /// <summary>
        /// Undoes what Start set up: it drops the static state and detaches both event handlers so
        /// a stopped game no longer reacts to platform events.
        /// </summary>
        public override void Stop()
        {
            base.Stop();

            // Code that reads StateInternal after Stop gets null instead of the state of the
            // stopped game.
            StateInternal = null;

            // Event subscriptions stack, so without these removals a Stop followed by Start would
            // attach each handler a second time and every transport or new player would trigger
            // the work twice.
            BlockTransporter.OnBlockchainTransportDidComplete -= EnsurePlayerIsInitialized;
            Chimaera.OnPlayerCreated -= HandleOnPlayerCreated;
        }

        /// <summary>
        /// Declares one SQLite table per persisted model type. sqlite-net's CreateTable creates a
        /// missing table and adds columns that the model has but the table lacks, so this runs on
        /// both new and existing databases without dropping data.
        /// </summary>
        public override void CreateOrMigrateTables(SQLiteConnection storageService)
        {
            // The base call first creates the platform's own tables, which the game tables sit
            // beside in the same connection.
            base.CreateOrMigrateTables(storageService);

            // Per-player inventory rows, keyed by player name as GuaranteeInventoryExists shows.
            storageService.CreateTable<TreatfighterPlayerInventory>();
            storageService.CreateTable<CrystalBundle>();
            storageService.CreateTable<Fighter>();
            storageService.CreateTable<FighterName>();
            storageService.CreateTable<FighterType>();
            storageService.CreateTable<FighterTypeMoveProbability>();
            storageService.CreateTable<DeconstructedCandy>();
            storageService.CreateTable<Deconstruction>();
            storageService.CreateTable<GrantedFighterBreadcrumb>();
            storageService.CreateTable<Goody>();
            storageService.CreateTable<BundledGoody>();
            storageService.CreateTable<GoodyBundle>();
            storageService.CreateTable<OwnedGoody>();
            // Reward tables and their entries; SeedLootTables and SeedSweeteners fill these with
            // rows whose TableId refers back to an ActivityRewardsTable.
            storageService.CreateTable<ActivityRewardsTable>();
            storageService.CreateTable<ActivityReward>();
            storageService.CreateTable<TournamentBlueprint>();
            storageService.CreateTable<TournamentInstance>();
            storageService.CreateTable<UnclaimedTournamentReward>();
            storageService.CreateTable<ExpeditionBlueprint>();
            storageService.CreateTable<ExpeditionInstance>();
            storageService.CreateTable<ActivityRewardInstance>();
            // Instance tables such as this one are also listed in DestroyRowsOlderThan, while the
            // reference tables seeded at startup are not.
            storageService.CreateTable<MatchResult>();
            storageService.CreateTable<Recipe>();
            storageService.CreateTable<RecipeInstance>();
            storageService.CreateTable<AuthoredRecipeArmor>();
            storageService.CreateTable<RecipeMove>();
            storageService.CreateTable<AuthoredRecipeArmor>();
            storageService.CreateTable<AuthoredRecipeCandy>();
            storageService.CreateTable<Candy>();
            storageService.CreateTable<CandyInstance>();
            storageService.CreateTable<SweetenerBlueprint>();
            storageService.CreateTable<SweetenerInstance>();
            storageService.CreateTable<SweetenerRewardChoice>();
            storageService.CreateTable<SweetenerCandy>();
            storageService.CreateTable<PreviousSweetnessBreadcrumb>();
            storageService.CreateTable<ArmorPiece>();
            storageService.CreateTable<MoveInstance>();
            storageService.CreateTable<FighterMoveBlueprint>();
            storageService.CreateTable<FighterAnimation>();
            storageService.CreateTable<Animation>();
            storageService.CreateTable<FighterForSale>();
            storageService.CreateTable<SoldFighter>();
            storageService.CreateTable<UndoLog>();
            storageService.CreateTable<LeftTournamentBreadcrumb>();
            storageService.CreateTable<TournamentEntryBreadcrumb>();
            // Holds the periodic database hashes written by ProcessActivities and checked and
            // removed by ReverseActivities.
            storageService.CreateTable<DatabaseHash>();
        }

        // Game calls this to create the actual sequence objects
        public override void UpdatePendingSequences(SQLiteConnection storageService)
        {
            // After the base sequences, this loads a pending sequence for each of five instance
            // types and inserts it through the given connection. The null-conditional call skips
            // any type whose Load returns null, so having no pending sequence for a type is a
            // normal case and not an error.
            base.UpdatePendingSequences(storageService);

            SqliteSequence.Load<ExpeditionInstance>()?.Insert(storageService);
            SqliteSequence.Load<TournamentInstance>()?.Insert(storageService);
            SqliteSequence.Load<RecipeInstance>()?.Insert(storageService);
            SqliteSequence.Load<SweetenerInstance>()?.Insert(storageService);
            SqliteSequence.Load<Fighter>()?.Insert(storageService);
        }

        /// <summary>
        /// Passes the same height to Destroy for each game instance and breadcrumb table after the
        /// platform tables. Reference tables filled at setup (Candy, Recipe, FighterType,
        /// FighterMoveBlueprint, Goody and the like) are not in this list, so seeded data is never
        /// pruned here.
        /// </summary>
        public override void DestroyRowsOlderThan(int height, SQLiteConnection storageService)
        {
            // Platform rows are handled first by the base implementation; the game tables follow
            // in the order listed.
            base.DestroyRowsOlderThan(height, storageService);

            // A table created in CreateOrMigrateTables but missing from this list is never passed
            // to Destroy, so a new instance table has to be added here as well.
            storageService.Destroy<Fighter>(height);
            storageService.Destroy<DeconstructedCandy>(height);
            storageService.Destroy<Deconstruction>(height);
            storageService.Destroy<GrantedFighterBreadcrumb>(height);
            
            // Owned goodies are pruned, but the Goody, BundledGoody and GoodyBundle definition
            // tables are left in place.
            storageService.Destroy<OwnedGoody>(height);
            
            storageService.Destroy<TournamentInstance>(height);
            
            // Unclaimed tournament rewards are pruned with the same height as tournament
            // instances.
            storageService.Destroy<UnclaimedTournamentReward>(height);

            storageService.Destroy<LeftTournamentBreadcrumb>(height);
            storageService.Destroy<ExpeditionInstance>(height);
            storageService.Destroy<ActivityRewardInstance>(height);
            storageService.Destroy<MatchResult>(height);
            storageService.Destroy<RecipeInstance>(height);
            storageService.Destroy<CandyInstance>(height);
            storageService.Destroy<SweetenerInstance>(height);
            storageService.Destroy<PreviousSweetnessBreadcrumb>(height);
            storageService.Destroy<ArmorPiece>(height);
            storageService.Destroy<MoveInstance>(height);
            storageService.Destroy<FighterAnimation>(height);
            storageService.Destroy<FighterForSale>(height);
            storageService.Destroy<SoldFighter>(height);
            // UndoLog rows are pruned with the same height as every other table listed here.
            storageService.Destroy<UndoLog>(height);
            storageService.Destroy<TournamentEntryBreadcrumb>(height);
        }

        /// <summary>
        /// Runs once when storage is first set up: it imports the reference tables from resources
        /// and then writes the game's configuration rows. Each configuration row carries GameId
        /// "tftr", a Key, the value as a string and a ValueType telling readers how to parse that
        /// string.
        /// </summary>
        public override void InitializeStorageService(SQLiteConnection storageService)
        {
            base.InitializeStorageService(storageService);
            // Reference data goes in before any configuration row.
            SeedTablesWithResourceAssembly();

            // Stored as ImmutableText and not as a number, so readers receive the string
            // unchanged.
            storageService.Insert(new ChimaeraGameConfiguration { GameId = "tftr", Key = "StartingRecipes", value = "5864a19bc8c02d34eaef9455af0baf2c", ValueType = ConfigurationValueType.ImmutableText });
            // Integer settings are written with int.ToString(), which has no decimal separator, so
            // the stored text is the same in every culture. Here ELOKFactor is stored as "50".
            storageService.Insert(new ChimaeraGameConfiguration { GameId = "tftr", Key = "ELOKFactor", value = 50.ToString(), ValueType = ConfigurationValueType.Integer });
            // Number settings are written as literal strings such as "0.15", so they always use a
            // dot as the decimal separator, whatever the machine's culture settings.
            storageService.Insert(new ChimaeraGameConfiguration { GameId = "tftr", Key = "ALMS", value = "0.15", ValueType = ConfigurationValueType.Number});
            // StartingCrystals is stored as "0", meaning a zero count.
            storageService.Insert(new ChimaeraGameConfiguration { GameId = "tftr", Key = "StartingCrystals", value = 0.ToString(), ValueType = ConfigurationValueType.Integer });
            // RequiredCandyPerMove is stored as "20".
            storageService.Insert(new ChimaeraGameConfiguration { GameId = "tftr", Key = "RequiredCandyPerMove", value = 20.ToString(), ValueType = ConfigurationValueType.Integer });
            // ExchangeListingFee is an Integer setting of 10; the next row,
            // ExchangeSalePercentage, is a Number.
            storageService.Insert(new ChimaeraGameConfiguration { GameId = "tftr", Key = "ExchangeListingFee", value = 10.ToString(), ValueType = ConfigurationValueType.Integer });
            // Stored as the fraction 0.04 and not as the whole number 4.
            storageService.Insert(new ChimaeraGameConfiguration { GameId = "tftr", Key = "ExchangeSalePercentage", value = "0.04", ValueType = ConfigurationValueType.Number });
            // Exactly one WalletAddress row is inserted: the branch is chosen by the wallet's
            // UseTestnet setting, and both branches use the same key and the Address value type.
            if (Chimaera.Wallet.Settings.UseTestnet)
                storageService.Insert(new ChimaeraGameConfiguration
                {
                    GameId = "tftr",
                    Key = "WalletAddress",
                    value = "cXdhgX7Y5BCDU2FoY65uwrmr1P4gnetUQn",
                    ValueType = ConfigurationValueType.Address
                });
            else
                storageService.Insert(new ChimaeraGameConfiguration
                {
                    GameId = "tftr",
                    Key = "WalletAddress",
                    value = "CYEZ5oeKhDM5W2C7ty9UQnWQZuG3sxHV1G",
                    ValueType = ConfigurationValueType.Address
                });
            // Cook costs rise with quality: Common 15, Uncommon 25, Rare 30, Epic 45.
            storageService.Insert(new ChimaeraGameConfiguration { GameId = "tftr", Key = "CommonRecipeCookCost", value = 15.ToString(), ValueType = ConfigurationValueType.Integer });
            storageService.Insert(new ChimaeraGameConfiguration { GameId = "tftr", Key = "UncommonRecipeCookCost", value = 25.ToString(), ValueType = ConfigurationValueType.Integer });
            storageService.Insert(new ChimaeraGameConfiguration { GameId = "tftr", Key = "RareRecipeCookCost", value = 30.ToString(), ValueType = ConfigurationValueType.Integer });
            storageService.Insert(new ChimaeraGameConfiguration { GameId = "tftr", Key = "EpicRecipeCookCost", value = 45.ToString(), ValueType = ConfigurationValueType.Integer });
            // Cook durations by quality: Common 10, Uncommon 20, Rare 50, Epic 100, so an Epic
            // recipe takes ten times as long as a Common one.
            storageService.Insert(new ChimaeraGameConfiguration { GameId = "tftr", Key = "CommonCookDuration", value = 10.ToString(), ValueType = ConfigurationValueType.Integer });
            storageService.Insert(new ChimaeraGameConfiguration { GameId = "tftr", Key = "UncommonCookDuration", value = 20.ToString(), ValueType = ConfigurationValueType.Integer });
            storageService.Insert(new ChimaeraGameConfiguration { GameId = "tftr", Key = "RareCookDuration", value = 50.ToString(), ValueType = ConfigurationValueType.Integer });
            storageService.Insert(new ChimaeraGameConfiguration { GameId = "tftr", Key = "EpicCookDuration", value = 100.ToString(), ValueType = ConfigurationValueType.Integer });
            // Move counts by quality: Common 3, Uncommon 4, Rare 6, Epic 8.
            storageService.Insert(new ChimaeraGameConfiguration { GameId = "tftr", Key = "CommonMoveCount", value = 3.ToString(), ValueType = ConfigurationValueType.Integer });
            storageService.Insert(new ChimaeraGameConfiguration { GameId = "tftr", Key = "UncommonMoveCount", value = 4.ToString(), ValueType = ConfigurationValueType.Integer });
            storageService.Insert(new ChimaeraGameConfiguration { GameId = "tftr", Key = "RareMoveCount", value = 6.ToString(), ValueType = ConfigurationValueType.Integer });
            storageService.Insert(new ChimaeraGameConfiguration { GameId = "tftr", Key = "EpicMoveCount", value = 8.ToString(), ValueType = ConfigurationValueType.Integer });
            // Recipes and fighters share the same inventory limit of 48.
            storageService.Insert(new ChimaeraGameConfiguration { GameId = "tftr", Key = "MaxRecipeInventoryAmount", value = 48.ToString(), ValueType = ConfigurationValueType.Integer });
            storageService.Insert(new ChimaeraGameConfiguration { GameId = "tftr", Key = "MaxFighterInventoryAmount", value = 48.ToString(), ValueType = ConfigurationValueType.Integer });
            // Deconstruction settings: an Integer DeconstructionBlocks of 10 and a Number
            // DeconstructionReturnPercent stored as the fraction 0.5.
            storageService.Insert(new ChimaeraGameConfiguration { GameId = "tftr", Key = "DeconstructionBlocks", value = 10.ToString(), ValueType = ConfigurationValueType.Integer });
            storageService.Insert(new ChimaeraGameConfiguration { GameId = "tftr", Key = "DeconstructionReturnPercent", value = "0.5", ValueType = ConfigurationValueType.Number });
            // Logged only after every configuration row has been inserted; an exception from any
            // insert above ends the method before this line.
            Logger.Log("[Treatfighter] Initialized Storage Service.");
        }

        /// <summary>
        /// Runs once per processed block. It resolves all resolvable activities, delists expired
        /// fighter listings and, every tenth block, stores a hash of the database.
        /// ReverseActivities undoes these steps in the opposite order.
        /// </summary>
        public override void ProcessActivities(Block block)
        {
            // This stopwatch times only the activity query; each activity's Resolve gets its own
            // stopwatch below.
            Stopwatch sw = new Stopwatch();
            sw.Start();
            // ToList takes a snapshot before any Resolve runs, so activities created or changed by
            // one resolution are not added to this pass, and the query is not enumerated while the
            // state it reads is being changed.
            var list = State.GetResolvableActivities().ToList();
            sw.Stop();
            CommandExecuter.AddStat($"GetResolvableActivities", sw);
            // An empty list skips both the log line and the loop.
            if (list.Count > 0)
            {
                Logger.Log($"[Treatfighter] Resolving {list.Count} Activities");
                foreach (var activity in list)
                {
                    // Each activity has its own try, so one failing Resolve only logs a warning
                    // and the rest still run. Nothing here rolls back changes that the failed
                    // Resolve made before it threw.
                    try
                    {
                        // The timing is recorded under the concrete activity type name, so all
                        // activities of one class add to the same stat.
                        Stopwatch sw2 = new Stopwatch();
                        sw2.Start();
                        activity.Resolve(State);
                        sw2.Stop();
                        CommandExecuter.AddStat($"{activity.GetType().Name}", sw2);
                    }
                    catch (Exception e)
                    {
                        // The warning carries the type name, message and stack trace.
                        Logger.LogWarning("[Chimaera] Skipping problematic Activity Resolution " + activity.GetType().Name + ". Reason: " + e.Message + "\nStacktrace: " + e.StackTrace);
                    }
                }
            }

            // Delist expired fighters
            var now = State.CurrentBlockTimeUtc;
            // A listing counts as expired when its Expiration is at or before the current block
            // time. A listing that expires exactly at this block's time is delisted now, not in
            // the next block.
            var expiredListings = ChimaeraPlatform.Storage.StorageService.Load<FighterForSale>(ffs => ffs.Expiration <= now);
            // Each expired listing is delisted one by one, after all activities for this block
            // have resolved.
            expiredListings.ForEach(l => l.Delist());

            // Store a database state every ten blocks
            if(block.Height % 10 == 0)
            {
                // Only heights that are multiples of ten get a row (10, 20, 30, but not 15). The
                // height is both the row Id and its DeletedHeight, and ReverseActivities finds the
                // row by that Id with includeDeleted set to true.
                new DatabaseHash { Id = block.Height, Hash = State.ComputeDatabaseHash(), DeletedHeight = block.Height }.Insert();
            }
        }

        /// <summary>
        /// Undoes one block in the opposite order of ProcessActivities. The hash check comes first
        /// because the hash was stored as the last step of processing, so the database should still
        /// match it before any reversal runs. After that, activities are reversed and listings
        /// delisted by this block are relisted.
        /// </summary>
        public override void ReverseActivities(Block block)
        {
            if (block.Height % 10 == 0)
            {
                // Computed before any reversal, so it describes the database as it stood after
                // this block was processed.
                var hash = State.ComputeDatabaseHash();
                // includeDeleted is needed to find the row, since it was stored with DeletedHeight
                // set to its own height.
                var storedHash = StorageService.Single<DatabaseHash>(block.Height, includeDeleted: true);
                // A mismatch is only logged as an error; the reversal continues either way.
                if (storedHash.Hash != hash)
                {
                    Logger.LogError($"DATABASE HASH DOESN'T MATCH {block.Height} {storedHash.Hash} != {hash}");
                }
                // The hash row is loaded again and destroyed, so no hash is left for this height
                // once the block is reversed, and processing the block again can store a new one
                // under the same Id.
                StorageService.Single<DatabaseHash>(block.Height, includeDeleted: true).Destroy();
                // Logs the height together with the hash computed just now.
                Logger.Log($"[Chimaera] Destroyed database hash {block.Height} Current: {hash}");
            }

            // Snapshot of the reversible activities, taken before any Reverse runs, as in
            // ProcessActivities.
            var list = State.GetReversibleActivities().ToList();
            if (list.Count > 0)
            {
                Logger.Log($"[Treatfighter] Reversing {list.Count} Activities");
                foreach (var activity in list)
                {
                    try
                    {
                        // A failing reversal is logged and skipped in the same way as a failing
                        // resolution; the remaining activities are still reversed.
                        activity.Reverse(State);
                    }
                    catch (Exception e)
                    {
                        Logger.LogWarning("[Chimaera] Skipping problematic Activity Reversal " + activity.GetType().Name + ". Reason: " + e.Message + "\nStacktrace: " + e.StackTrace);
                    }
                }
            }

            // Relist fighters now unlisted
            var now = State.PreviousBlockTimeUtc;
            // Selects listings deleted at this block's height whose Expiration is at or after the
            // previous block's time. For example, with a previous block time of 100 and a current
            // time of 110, a listing expiring at 105 was delisted when this block was processed
            // and matches here; one expiring at 95 does not.
            var unDelistedListings = ChimaeraPlatform.Storage.StorageService.Load<FighterForSale>(ffs => ffs.Expiration >= now && ffs.DeletedHeight == block.Height, includeDeleted: true);
            // Each matched listing is relisted, undoing the expiry sweep of the block being
            // reversed.
            unDelistedListings.ForEach(l => l.Relist());
        }

        /// <summary>
        /// Handler for the platform's player-created event; the inventory returned by
        /// GuaranteeInventoryExists is not used here.
        /// </summary>
        void HandleOnPlayerCreated(ChimaeraPlayer player)
        {
            GuaranteeInventoryExists(player);
        }

        /// <summary>
        /// Reads the current local player's inventory and, if it is not yet initialized, submits an
        /// InitializePlayer command with argument 1 at the lowest priority. It runs from Start when
        /// no transport is pending and after each completed transport.
        /// </summary>
        void EnsurePlayerIsInitialized()
        {
            if (!ChimaeraPlayer.Current.GetInventory().IsInitialized)
            {
                Command.Submit(TreatfighterCommand.InitializePlayer, 1, CommandPriority.Lowest);
                ChimaeraPlatform.Logger.Log("[TreatFighter] Sending command to initialize local player!");
            }
        }

        /// <summary>
        /// Returns the player's inventory, creating it first if none exists under the player's
        /// name and no blocks are being transported. This is shared by the player-created event
        /// and other internal callers.
        /// </summary>
        internal static TreatfighterPlayerInventory GuaranteeInventoryExists(ChimaeraPlayer player)
        {
            // Inventories are keyed by player name, so two players with the same name would share
            // one row.
            var inventory = StorageService.Single<TreatfighterPlayerInventory>(player.Name);
            // While blocks are transported, the worker must see only the confirmed state: a
            // missing inventory is handed back unsaved, and made after the transport.
            if (inventory == null && Chimaera.IsTransporting)
            {
                // This early return also skips the initialize-command check at the end, so no
                // command is submitted for the selected player while a transport is running.
                return new TreatfighterPlayerInventory { Id = player.Name };
            }
            // Outside a transport, a missing inventory is created and inserted right away.
            if (inventory == null)
            {
                // The current IsPending value is saved so that it can be restored afterwards;
                // during the insert the flag is forced to true, and the log line calls the
                // resulting row pending.
                var wasPending = Command.IsPending;
                Command.IsPending = true;
                try
                {
                    inventory = new TreatfighterPlayerInventory { Id = player.Name };
                    inventory.Insert();
                    Logger.Log($"[Treatfighter] Also created pending {inventory}");
                }
                finally
                {
                    // Restored in finally, so an exception from Insert cannot leave IsPending
                    // stuck at true. Restoring the saved value, not false, keeps the flag set when
                    // the caller was already pending.
                    Command.IsPending = wasPending;
                }
            }
            // Only the locally selected player triggers an initialize command, whether its
            // inventory already existed or was just created; inventories of other players are
            // returned without one.
            if (player.Name == Chimaera.GetSelectedName() && !inventory.IsInitialized)
            {
                Command.Submit(TreatfighterCommand.InitializePlayer, 1, CommandPriority.Lowest);
                ChimaeraPlatform.Logger.Log("[TreatFighter] Sending command to initialize local player!");
            }
            // The result is never null: it is either the stored row, a newly inserted one, or the
            // unsaved placeholder returned during transport.
            return inventory;
        }

        /// <summary>
        /// Fills the reference tables from the resource assembly, one DataImporter call per
        /// resource category, in the order shown. InitializeStorageService calls this before it
        /// writes any configuration rows.
        /// </summary>
        private void SeedTablesWithResourceAssembly()
        {
            Logger.Debug("[SeedTables] SEEDING TABLES==================================================================");
            DataImporter.InsertIntoDatabase<Candy>(ResourceCategory.Candy);
            DataImporter.InsertIntoDatabase<Animation>(ResourceCategory.Animation);
            DataImporter.InsertIntoDatabase<FighterType>(ResourceCategory.FighterType);
            DataImporter.InsertIntoDatabase<FighterName>(ResourceCategory.FighterName);
            DataImporter.InsertIntoDatabase<FighterMoveBlueprint>(ResourceCategory.FighterMoveBlueprint);
            DataImporter.InsertIntoDatabase<Recipe>(ResourceCategory.Recipe);
            DataImporter.InsertIntoDatabase<Goody>(ResourceCategory.Goody);
            DataImporter.InsertIntoDatabase<GoodyBundle>(ResourceCategory.GoodyBundle);
            DataImporter.InsertIntoDatabase<CrystalBundle>(ResourceCategory.CrystalBundle);
            DataImporter.InsertIntoDatabase<ActivityRewardsTable>(ResourceCategory.ActivityRewardsTable);
            DataImporter.InsertIntoDatabase<SweetenerBlueprint>(ResourceCategory.SweetenerBlueprint);
            DataImporter.InsertIntoDatabase<ExpeditionBlueprint>(ResourceCategory.ExpeditionBlueprint);
            DataImporter.InsertIntoDatabase<TournamentBlueprint>(ResourceCategory.TournamentBlueprint);
            Logger.Debug("[SeedTables] DONE SEEDING TABLES==============================================================");
        }

        #region Seed Data
        /// <summary>
        /// Inserts 25 candy rows through the static StorageService, each with a name and a fixed
        /// AuthoredId. The Guid constructor reads each 32-hex-digit string as a GUID. The move
        /// blueprints and reward rows further down refer to candy by numbers 1 to 25, which match
        /// the positions in this insert order.
        /// </summary>
        private void SeedCandyTable()
        {
            {
                StorageService.Insert(new Candy { Name = "Licorice Piece", AuthoredId = new Guid("7ff63ec3352c6ea498ad55c4f2fb375c") });
                StorageService.Insert(new Candy { Name = "Jawbreaker", AuthoredId = new Guid("4d85b9b75d8bdb24a85a8df9fa935cb9") });
                StorageService.Insert(new Candy { Name = "Chocolate Nut", AuthoredId = new Guid("40067d7d6651cbc4c8ed785d73e9ab57") });
                StorageService.Insert(new Candy { Name = "Ring Pop", AuthoredId = new Guid("934dae05689f30e45804d497aee0b47c") });
                StorageService.Insert(new Candy { Name = "Fizzy Powder", AuthoredId = new Guid("16e0b3072b404584294cdee505e47827") });
                StorageService.Insert(new Candy { Name = "Chocolate Chip", AuthoredId = new Guid("7ddba6f2b08af9544a97eae6af175005") });
                StorageService.Insert(new Candy { Name = "Candy Corn", AuthoredId = new Guid("8ac3d9f02a3eb7246a96ce73b5ee215c") });
                StorageService.Insert(new Candy { Name = "Banana Chew", AuthoredId = new Guid("5a0873366c2da6841b72a86d6ff6931f") });
                StorageService.Insert(new Candy { Name = "Fruit Slice", AuthoredId = new Guid("12ea78d4e0f3e5b4188204787fa86d15") });
                StorageService.Insert(new Candy { Name = "Candy Button", AuthoredId = new Guid("f6025c1b55e8da24d96f0ecebf74c436") });
                StorageService.Insert(new Candy { Name = "Cotton Candy", AuthoredId = new Guid("4c8a2a0556498234ea6a1a80d41cbeb1") });
                StorageService.Insert(new Candy { Name = "Toffee Chunk", AuthoredId = new Guid("230bc5ac6ab7a6d47a66fc06a0e0e38d") });
                StorageService.Insert(new Candy { Name = "Jelly Bean", AuthoredId = new Guid("9b70e72204422924092c93efc1d92975") });
                StorageService.Insert(new Candy { Name = "Sugar Glaze", AuthoredId = new Guid("3d47dfc5ce519c5468f16819b251e6c7") });
                StorageService.Insert(new Candy { Name = "Licorice Lace", AuthoredId = new Guid("524c8f4fcb50ea04dafde192f30c7656") });
                StorageService.Insert(new Candy { Name = "Peppermint", AuthoredId = new Guid("63a8ea7465eec024b8f087e173258257") });
                StorageService.Insert(new Candy { Name = "Candy Ribbon", AuthoredId = new Guid("e5afded6705a20347b1c556ac877fb0f") });
                StorageService.Insert(new Candy { Name = "Cinnamon Ball", AuthoredId = new Guid("1983b3b74a9e8f14b981c94c32d7648b") });
                StorageService.Insert(new Candy { Name = "Candy Cane", AuthoredId = new Guid("4e343f681aaa0e847babeae458b68264") });
                StorageService.Insert(new Candy { Name = "Gumball", AuthoredId = new Guid("87040ddff0cbf894dbbda4f266cae4e7") });
                StorageService.Insert(new Candy { Name = "Gummi Bear", AuthoredId = new Guid("af509c01933ece1449c3106081e16d75") });
                StorageService.Insert(new Candy { Name = "Hard Candy", AuthoredId = new Guid("d6478df9c70598c4ebb62ffab7dd798b") });
                StorageService.Insert(new Candy { Name = "Marshmallow", AuthoredId = new Guid("2aae625ba8b18ef4ba8f32a45702f9af") });
                StorageService.Insert(new Candy { Name = "Gum Drop", AuthoredId = new Guid("c27742730cd42494fa0276cffe1ef1ef") });
                StorageService.Insert(new Candy { Name = "Nonpareil", AuthoredId = new Guid("8aac464529cffe0459c0415508b0432e") });
            }
        }

        /// <summary>
        /// Pairs candy numbers with armor slots. Candy 1 has all 17 slots, candy 2 to 5 have the
        /// head and both shoulders, candy 6 has both shoulders and all four arm pieces, candy 7 the
        /// four arm pieces only, candy 11 and 12 the torso and both hands, and candy 13 the torso
        /// only; no rows exist for 8, 9 or 10.
        /// </summary>
        [Obsolete("Taking a storage service and using it is no longer supported. Use `StorageService` directly.")]
        private void SeedArmorPieceTable(IStorageService storageService)
        {
            {
                storageService.Insert(new ArmorPiece { Candy = 1, ArmorType = ArmorType.Torso });
                storageService.Insert(new ArmorPiece { Candy = 1, ArmorType = ArmorType.Head });
                storageService.Insert(new ArmorPiece { Candy = 1, ArmorType = ArmorType.LeftFoot });
                storageService.Insert(new ArmorPiece { Candy = 1, ArmorType = ArmorType.LowerLeftArm });
                storageService.Insert(new ArmorPiece { Candy = 1, ArmorType = ArmorType.LeftHand });
                storageService.Insert(new ArmorPiece { Candy = 1, ArmorType = ArmorType.LowerLeftLeg });
                storageService.Insert(new ArmorPiece { Candy = 1, ArmorType = ArmorType.LeftShoulder });
                storageService.Insert(new ArmorPiece { Candy = 1, ArmorType = ArmorType.UpperLeftArm });
                storageService.Insert(new ArmorPiece { Candy = 1, ArmorType = ArmorType.UpperLeftLeg });
                storageService.Insert(new ArmorPiece { Candy = 1, ArmorType = ArmorType.RightFoot });
                storageService.Insert(new ArmorPiece { Candy = 1, ArmorType = ArmorType.LowerRightArm });
                storageService.Insert(new ArmorPiece { Candy = 1, ArmorType = ArmorType.RightHand });
                storageService.Insert(new ArmorPiece { Candy = 1, ArmorType = ArmorType.LowerRightLeg });
                storageService.Insert(new ArmorPiece { Candy = 1, ArmorType = ArmorType.RightShoulder });
                storageService.Insert(new ArmorPiece { Candy = 1, ArmorType = ArmorType.UpperRightArm });
                storageService.Insert(new ArmorPiece { Candy = 1, ArmorType = ArmorType.UpperRightLeg });
                storageService.Insert(new ArmorPiece { Candy = 1, ArmorType = ArmorType.Waist });
                storageService.Insert(new ArmorPiece { Candy = 2, ArmorType = ArmorType.Head });
                storageService.Insert(new ArmorPiece { Candy = 2, ArmorType = ArmorType.LeftShoulder });
                storageService.Insert(new ArmorPiece { Candy = 2, ArmorType = ArmorType.RightShoulder });
                storageService.Insert(new ArmorPiece { Candy = 3, ArmorType = ArmorType.Head });
                storageService.Insert(new ArmorPiece { Candy = 3, ArmorType = ArmorType.LeftShoulder });
                storageService.Insert(new ArmorPiece { Candy = 3, ArmorType = ArmorType.RightShoulder });
                storageService.Insert(new ArmorPiece { Candy = 4, ArmorType = ArmorType.Head });
                storageService.Insert(new ArmorPiece { Candy = 4, ArmorType = ArmorType.LeftShoulder });
                storageService.Insert(new ArmorPiece { Candy = 4, ArmorType = ArmorType.RightShoulder });
                storageService.Insert(new ArmorPiece { Candy = 5, ArmorType = ArmorType.Head });
                storageService.Insert(new ArmorPiece { Candy = 5, ArmorType = ArmorType.LeftShoulder });
                storageService.Insert(new ArmorPiece { Candy = 5, ArmorType = ArmorType.RightShoulder });
                storageService.Insert(new ArmorPiece { Candy = 6, ArmorType = ArmorType.LowerLeftArm });
                storageService.Insert(new ArmorPiece { Candy = 6, ArmorType = ArmorType.LeftShoulder });
                storageService.Insert(new ArmorPiece { Candy = 6, ArmorType = ArmorType.UpperLeftArm });
                storageService.Insert(new ArmorPiece { Candy = 6, ArmorType = ArmorType.LowerRightArm });
                storageService.Insert(new ArmorPiece { Candy = 6, ArmorType = ArmorType.RightShoulder });
                storageService.Insert(new ArmorPiece { Candy = 6, ArmorType = ArmorType.UpperRightArm });
                storageService.Insert(new ArmorPiece { Candy = 7, ArmorType = ArmorType.LowerLeftArm });
                storageService.Insert(new ArmorPiece { Candy = 7, ArmorType = ArmorType.UpperLeftArm });
                storageService.Insert(new ArmorPiece { Candy = 7, ArmorType = ArmorType.LowerRightArm });
                storageService.Insert(new ArmorPiece { Candy = 7, ArmorType = ArmorType.UpperRightArm });
                storageService.Insert(new ArmorPiece { Candy = 11, ArmorType = ArmorType.Torso });
                storageService.Insert(new ArmorPiece { Candy = 11, ArmorType = ArmorType.LeftHand });
                storageService.Insert(new ArmorPiece { Candy = 11, ArmorType = ArmorType.RightHand });
                storageService.Insert(new ArmorPiece { Candy = 12, ArmorType = ArmorType.Torso });
                storageService.Insert(new ArmorPiece { Candy = 12, ArmorType = ArmorType.LeftHand });
                storageService.Insert(new ArmorPiece { Candy = 12, ArmorType = ArmorType.RightHand });
                storageService.Insert(new ArmorPiece { Candy = 13, ArmorType = ArmorType.Torso });
            }
        }

        /// <summary>
        /// Inserts 12 animations: one Common, three Uncommon, three Rare and five Epic, each with a
        /// fixed AuthoredId.
        /// </summary>
        private void SeedAnimationsTable(SQLiteConnection storageService)
        {
            {
                storageService.Insert(new Animation { Quality = Quality.Common, Name = "Right_Cross", AuthoredId = new Guid("917e27ec19ff3d0469f6c596456816e6") });
                storageService.Insert(new Animation { Quality = Quality.Uncommon, Name = "Uppercut", AuthoredId = new Guid("a170f9f3f97b8eb449c0c99a916e55d7") });
                storageService.Insert(new Animation { Quality = Quality.Uncommon, Name = "Downward Fist Smash", AuthoredId = new Guid("f33c74e6f1b46ca4bb5acf6edc77cab5") });
                storageService.Insert(new Animation { Quality = Quality.Uncommon, Name = "Three Quick Jabs", AuthoredId = new Guid("64732638e355d5c4aa2de28c3db4aa72") });
                storageService.Insert(new Animation { Quality = Quality.Rare, Name = "Haymaker", AuthoredId = new Guid("a2a185e545436814d88dd078a0e38521") });
                storageService.Insert(new Animation { Quality = Quality.Rare, Name = "Three Quick Spins", AuthoredId = new Guid("ed324300aa2c0c044b752d0eae3780f4") });
                storageService.Insert(new Animation { Quality = Quality.Rare, Name = "Straight Combo", AuthoredId = new Guid("a91a62fa8d656234d91ba0ad0d9388e3") });
                storageService.Insert(new Animation { Quality = Quality.Epic, Name = "Very Fast Slicing Combo", AuthoredId = new Guid("02ddcd6ee44173f4e874399531dc4708") });
                storageService.Insert(new Animation { Quality = Quality.Epic, Name = "Nut Kick Knee", AuthoredId = new Guid("81920526d9e12e246a8f02473a2f5ccc") });
                storageService.Insert(new Animation { Quality = Quality.Epic, Name = "Sweep Kick", AuthoredId = new Guid("0c2cdea6ff22b124da21882987b1707a") });
                storageService.Insert(new Animation { Quality = Quality.Epic, Name = "Drop Kick", AuthoredId = new Guid("2831df30e1a2dcf42a9a0c91ac4ea310") });
                storageService.Insert(new Animation { Quality = Quality.Epic, Name = "Boxing The Ears", AuthoredId = new Guid("c6e3c59b441552b48b341593bbc26634") });
            }

        }

        /// <summary>
        /// Inserts 25 move blueprints in five groups of five by MoveType: Heavy, Speedy, Tricky,
        /// Distance and Blocking. Each group runs Epic, Rare, Uncommon, Common, Common, and CandyId
        /// counts up from 1 to 25 without gaps, so Heavy uses candy 1 to 5 and Blocking uses 21 to
        /// 25.
        /// </summary>
        private void SeedFighterMoveBlueprint(SQLiteConnection storageService)
        {
            {
                storageService.Insert(new FighterMoveBlueprint { MoveType = MoveType.Heavy, Name = "Blackout Shot", CandyId = 1, Quality = Quality.Epic, AuthoredId = new Guid("e16531a733fda3e469fdff10eba65cb7") });
                storageService.Insert(new FighterMoveBlueprint { MoveType = MoveType.Heavy, Name = "Vicious Jawbreaker", CandyId = 2, Quality = Quality.Rare, AuthoredId = new Guid("aa7d856599e184f449d28925c2602a7b") });
                storageService.Insert(new FighterMoveBlueprint { MoveType = MoveType.Heavy, Name = "Choco Crunch", CandyId = 3, Quality = Quality.Uncommon, AuthoredId = new Guid("9f0df0ed13a684c4781d9dbf9741c66e") });
                storageService.Insert(new FighterMoveBlueprint { MoveType = MoveType.Heavy, Name = "Candied Knuckles", CandyId = 4, Quality = Quality.Common, AuthoredId = new Guid("86b323c2b2fd2494ab5ebc3514bc92d8") });
                storageService.Insert(new FighterMoveBlueprint { MoveType = MoveType.Heavy, Name = "Explosive Strike", CandyId = 5, Quality = Quality.Common, AuthoredId = new Guid("9fd0b9ef2e7dd344892669f1fab99f65") });

                storageService.Insert(new FighterMoveBlueprint { MoveType = MoveType.Speedy, Name = "Coco Chaos", CandyId = 6, Quality = Quality.Epic, AuthoredId = new Guid("1d1dec74ca350cc4d930164786a9dd81") });
                storageService.Insert(new FighterMoveBlueprint { MoveType = MoveType.Speedy, Name = "Sugar Rush", CandyId = 7, Quality = Quality.Rare, AuthoredId = new Guid("ad6d5d2808b443046b4911f8f5f9ff1c") });
                storageService.Insert(new FighterMoveBlueprint { MoveType = MoveType.Speedy, Name = "Slip on This", CandyId = 8, Quality = Quality.Uncommon, AuthoredId = new Guid("b1bd32de88b212047b2e0680677d78c4") });
                storageService.Insert(new FighterMoveBlueprint { MoveType = MoveType.Speedy, Name = "One Thousand Tiny Slices", CandyId = 9, Quality = Quality.Common, AuthoredId = new Guid("628ebc0bbb19ee6468b82f66f4b92720") });
                storageService.Insert(new FighterMoveBlueprint { MoveType = MoveType.Speedy, Name = "Right on the Button", CandyId = 10, Quality = Quality.Common, AuthoredId = new Guid("c28e13b4cb1f6ea4680f91010a400e10") });

                storageService.Insert(new FighterMoveBlueprint { MoveType = MoveType.Tricky, Name = "Light as a Feather", CandyId = 11, Quality = Quality.Epic, AuthoredId = new Guid("fa6144f9ad498124386f351a7f1ab546") });
                storageService.Insert(new FighterMoveBlueprint { MoveType = MoveType.Tricky, Name = "Toffee Tripper", CandyId = 12, Quality = Quality.Rare, AuthoredId = new Guid("2569d967c6768b44cbdfd514e4c5c73d") });
                storageService.Insert(new FighterMoveBlueprint { MoveType = MoveType.Tricky, Name = "Kick in the Beans", CandyId = 13, Quality = Quality.Uncommon, AuthoredId = new Guid("b889835e1cd6d3d4f9b4dd1989f49dac") });
                storageService.Insert(new FighterMoveBlueprint { MoveType = MoveType.Tricky, Name = "Sugary Sweep", CandyId = 14, Quality = Quality.Common, AuthoredId = new Guid("bd27fe1cce9af524c88761f9e4d5088b") });
                storageService.Insert(new FighterMoveBlueprint { MoveType = MoveType.Tricky, Name = "All Tied Up", CandyId = 15, Quality = Quality.Common, AuthoredId = new Guid("29d559bb41a79f145bf8605da8166943") });

                storageService.Insert(new FighterMoveBlueprint { MoveType = MoveType.Distance, Name = "Minty Blast", CandyId = 16, Quality = Quality.Epic, AuthoredId = new Guid("86bd4f81e96b986478b55fc51fbff6a4") });
                storageService.Insert(new FighterMoveBlueprint { MoveType = MoveType.Distance, Name = "Trick Shot", CandyId = 17, Quality = Quality.Rare, AuthoredId = new Guid("55e05ecea3f6a92438332222a0eee6a3") });
                storageService.Insert(new FighterMoveBlueprint { MoveType = MoveType.Distance, Name = "Atomic Blast", CandyId = 18, Quality = Quality.Uncommon, AuthoredId = new Guid("e201f96489499d74fbee4ee8786284ca") });
                storageService.Insert(new FighterMoveBlueprint { MoveType = MoveType.Distance, Name = "Wrong End the Stick", CandyId = 19, Quality = Quality.Common, AuthoredId = new Guid("2c5557528a8458f4395e6460b7864069") });
                storageService.Insert(new FighterMoveBlueprint { MoveType = MoveType.Distance, Name = "Bubble Blast", CandyId = 20, Quality = Quality.Common, AuthoredId = new Guid("a9d69fc0a1b8ae24cbd7249760200211") });

                storageService.Insert(new FighterMoveBlueprint { MoveType = MoveType.Blocking, Name = "Bounce Back", CandyId = 21, Quality = Quality.Epic, AuthoredId = new Guid("2c94f949a10e252428276588982ce0b1") });
                storageService.Insert(new FighterMoveBlueprint { MoveType = MoveType.Blocking, Name = "Impervious Shell", CandyId = 22, Quality = Quality.Rare, AuthoredId = new Guid("41416afb0d72f9b4ba30f089b713500f") });
                storageService.Insert(new FighterMoveBlueprint { MoveType = MoveType.Blocking, Name = "Cushion the Blow", CandyId = 23, Quality = Quality.Uncommon, AuthoredId = new Guid("431900a254d4df34d9f76a4608fecfaa") });
                storageService.Insert(new FighterMoveBlueprint { MoveType = MoveType.Blocking, Name = "Gum Drop Kick", CandyId = 24, Quality = Quality.Common, AuthoredId = new Guid("0090580c04ef9d84e88332f52c977b98") });
                storageService.Insert(new FighterMoveBlueprint { MoveType = MoveType.Blocking, Name = "A Classic Shield", CandyId = 25, Quality = Quality.Common, AuthoredId = new Guid("73eb61fc70a925a4ba010ecaa0d547c5") });
            }

        }

        /// <summary>
        /// Inserts five fighter types, each with Probability 20 for a total of 100, then five
        /// move-type probabilities for each type.
        /// </summary>
        private void SeedFighterTypes(SQLiteConnection storageService)
        {
            {
                //**NOTE** The order in which these are inserted is very important!
                storageService.Insert(new FighterType { Name = "Caramel", Probability = 20, AuthoredId = new Guid("85f361b8e55d02441a9826bffa0a18a2") });
                storageService.Insert(new FighterType { Name = "Chocolate", Probability = 20, AuthoredId = new Guid("a672e1daa87d2a544918cafb72b02aec") });
                storageService.Insert(new FighterType { Name = "Gummi", Probability = 20, AuthoredId = new Guid("c160f7adc7758614abe28ef74e54401f") });
                storageService.Insert(new FighterType { Name = "Rock Candy", Probability = 20, AuthoredId = new Guid("2522657fc73f23c4da7d3934d135265b") });
                storageService.Insert(new FighterType { Name = "White Chocolate", Probability = 20, AuthoredId = new Guid("4c2d03be70bf9294c8d50a8e2d8d0677") });

                // FighterTypeId 1 to 5 refers to the types above in insert order (1 Caramel, 2
                // Chocolate, 3 Gummi, 4 Rock Candy, 5 White Chocolate), which is why the note
                // above says the order matters. Each type's five values add up to 100, for example
                // 15+30+20+20+15 for type 1, and each type has one move type at 30: Distance,
                // Heavy, Tricky, Blocking and Speedy in that order.
                storageService.Insert(new FighterTypeMoveProbability { FighterTypeId = 1, MoveType = MoveType.Blocking, Probability = 15 });
                storageService.Insert(new FighterTypeMoveProbability { FighterTypeId = 1, MoveType = MoveType.Distance, Probability = 30 });
                storageService.Insert(new FighterTypeMoveProbability { FighterTypeId = 1, MoveType = MoveType.Heavy, Probability = 20 });
                storageService.Insert(new FighterTypeMoveProbability { FighterTypeId = 1, MoveType = MoveType.Speedy, Probability = 20 });
                storageService.Insert(new FighterTypeMoveProbability { FighterTypeId = 1, MoveType = MoveType.Tricky, Probability = 15 });

                storageService.Insert(new FighterTypeMoveProbability { FighterTypeId = 2, MoveType = MoveType.Blocking, Probability = 15 });
                storageService.Insert(new FighterTypeMoveProbability { FighterTypeId = 2, MoveType = MoveType.Distance, Probability = 15 });
                storageService.Insert(new FighterTypeMoveProbability { FighterTypeId = 2, MoveType = MoveType.Heavy, Probability = 30 });
                storageService.Insert(new FighterTypeMoveProbability { FighterTypeId = 2, MoveType = MoveType.Speedy, Probability = 20 });
                storageService.Insert(new FighterTypeMoveProbability { FighterTypeId = 2, MoveType = MoveType.Tricky, Probability = 20 });

                storageService.Insert(new FighterTypeMoveProbability { FighterTypeId = 3, MoveType = MoveType.Blocking, Probability = 20 });
                storageService.Insert(new FighterTypeMoveProbability { FighterTypeId = 3, MoveType = MoveType.Distance, Probability = 20 });
                storageService.Insert(new FighterTypeMoveProbability { FighterTypeId = 3, MoveType = MoveType.Heavy, Probability = 15 });
                storageService.Insert(new FighterTypeMoveProbability { FighterTypeId = 3, MoveType = MoveType.Speedy, Probability = 15 });
                storageService.Insert(new FighterTypeMoveProbability { FighterTypeId = 3, MoveType = MoveType.Tricky, Probability = 30 });

                storageService.Insert(new FighterTypeMoveProbability { FighterTypeId = 4, MoveType = MoveType.Blocking, Probability = 30 });
                storageService.Insert(new FighterTypeMoveProbability { FighterTypeId = 4, MoveType = MoveType.Distance, Probability = 20 });
                storageService.Insert(new FighterTypeMoveProbability { FighterTypeId = 4, MoveType = MoveType.Heavy, Probability = 20 });
                storageService.Insert(new FighterTypeMoveProbability { FighterTypeId = 4, MoveType = MoveType.Speedy, Probability = 15 });
                storageService.Insert(new FighterTypeMoveProbability { FighterTypeId = 4, MoveType = MoveType.Tricky, Probability = 15 });

                storageService.Insert(new FighterTypeMoveProbability { FighterTypeId = 5, MoveType = MoveType.Blocking, Probability = 20 });
                storageService.Insert(new FighterTypeMoveProbability { FighterTypeId = 5, MoveType = MoveType.Distance, Probability = 15 });
                storageService.Insert(new FighterTypeMoveProbability { FighterTypeId = 5, MoveType = MoveType.Heavy, Probability = 15 });
                storageService.Insert(new FighterTypeMoveProbability { FighterTypeId = 5, MoveType = MoveType.Speedy, Probability = 30 });
                storageService.Insert(new FighterTypeMoveProbability { FighterTypeId = 5, MoveType = MoveType.Tricky, Probability = 20 });

            }

        }

        /// <summary>
        /// Inserts name parts: Position 0 for first names and 1 for second names, grouped by
        /// quality. Common has 9 first and 8 second names, while Uncommon, Rare and Epic have 5 of
        /// each, for 47 rows in total, all with Probability 1. "Pop" appears twice, as a Common
        /// second name and as a Rare first name, and these are separate rows.
        /// </summary>
        private void SeedFighterNames(SQLiteConnection storageService)
        {
            {
                //First names
                storageService.Insert(new FighterName { Name = "Ice", Position = 0, Quality = Quality.Common, Probability = 1 });
                storageService.Insert(new FighterName { Name = "Lemon", Position = 0, Quality = Quality.Common, Probability = 1 });
                storageService.Insert(new FighterName { Name = "Bad", Position = 0, Quality = Quality.Common, Probability = 1 });
                storageService.Insert(new FighterName { Name = "Angry", Position = 0, Quality = Quality.Common, Probability = 1 });
                storageService.Insert(new FighterName { Name = "Happy", Position = 0, Quality = Quality.Common, Probability = 1 });
                storageService.Insert(new FighterName { Name = "Tricky", Position = 0, Quality = Quality.Common, Probability = 1 });
                storageService.Insert(new FighterName { Name = "Crazy", Position = 0, Quality = Quality.Common, Probability = 1 });
                storageService.Insert(new FighterName { Name = "Chewy", Position = 0, Quality = Quality.Common, Probability = 1 });
                storageService.Insert(new FighterName { Name = "Nutty", Position = 0, Quality = Quality.Common, Probability = 1 });
                //Second names
                storageService.Insert(new FighterName { Name = "Breaker", Position = 1, Quality = Quality.Common, Probability = 1 });
                storageService.Insert(new FighterName { Name = "Soup", Position = 1, Quality = Quality.Common, Probability = 1 });
                storageService.Insert(new FighterName { Name = "Licorice", Position = 1, Quality = Quality.Common, Probability = 1 });
                storageService.Insert(new FighterName { Name = "Coco", Position = 1, Quality = Quality.Common, Probability = 1 });
                storageService.Insert(new FighterName { Name = "Pop", Position = 1, Quality = Quality.Common, Probability = 1 });
                storageService.Insert(new FighterName { Name = "Butterscotch", Position = 1, Quality = Quality.Common, Probability = 1 });
                storageService.Insert(new FighterName { Name = "Fast", Position = 1, Quality = Quality.Common, Probability = 1 });
                storageService.Insert(new FighterName { Name = "Pudding", Position = 1, Quality = Quality.Common, Probability = 1 });

                storageService.Insert(new FighterName { Name = "Tasty", Position = 0, Quality = Quality.Uncommon, Probability = 1 });
                storageService.Insert(new FighterName { Name = "Rock", Position = 0, Quality = Quality.Uncommon, Probability = 1 });
                storageService.Insert(new FighterName { Name = "Caramel", Position = 0, Quality = Quality.Uncommon, Probability = 1 });
                storageService.Insert(new FighterName { Name = "Fudgy", Position = 0, Quality = Quality.Uncommon, Probability = 1 });
                storageService.Insert(new FighterName { Name = "Peanut", Position = 0, Quality = Quality.Uncommon, Probability = 1 });

                storageService.Insert(new FighterName { Name = "The Strong", Position = 1, Quality = Quality.Uncommon, Probability = 1 });
                storageService.Insert(new FighterName { Name = "The Chewy", Position = 1, Quality = Quality.Uncommon, Probability = 1 });
                storageService.Insert(new FighterName { Name = "The Chocolate", Position = 1, Quality = Quality.Uncommon, Probability = 1 });
                storageService.Insert(new FighterName { Name = "The Salty", Position = 1, Quality = Quality.Uncommon, Probability = 1 });
                storageService.Insert(new FighterName { Name = "The Sugary", Position = 1, Quality = Quality.Uncommon, Probability = 1 });

                storageService.Insert(new FighterName { Name = "Rocky", Position = 0, Quality = Quality.Rare, Probability = 1 });
                storageService.Insert(new FighterName { Name = "Pop", Position = 0, Quality = Quality.Rare, Probability = 1 });
                storageService.Insert(new FighterName { Name = "Minty", Position = 0, Quality = Quality.Rare, Probability = 1 });
                storageService.Insert(new FighterName { Name = "Toffee", Position = 0, Quality = Quality.Rare, Probability = 1 });
                storageService.Insert(new FighterName { Name = "Bubbles", Position = 0, Quality = Quality.Rare, Probability = 1 });

                storageService.Insert(new FighterName { Name = "Of Sugarville", Position = 1, Quality = Quality.Rare, Probability = 1 });
                storageService.Insert(new FighterName { Name = "Of Jellyton", Position = 1, Quality = Quality.Rare, Probability = 1 });
                storageService.Insert(new FighterName { Name = "Of Mintdom", Position = 1, Quality = Quality.Rare, Probability = 1 });
                storageService.Insert(new FighterName { Name = "Of Fudgeland", Position = 1, Quality = Quality.Rare, Probability = 1 });
                storageService.Insert(new FighterName { Name = "Of Sourway", Position = 1, Quality = Quality.Rare, Probability = 1 });

                storageService.Insert(new FighterName { Name = "Sir Mint", Position = 0, Quality = Quality.Epic, Probability = 1 });
                storageService.Insert(new FighterName { Name = "Lord Fizzy", Position = 0, Quality = Quality.Epic, Probability = 1 });
                storageService.Insert(new FighterName { Name = "Lady Fudge", Position = 0, Quality = Quality.Epic, Probability = 1 });
                storageService.Insert(new FighterName { Name = "Dame Sugar", Position = 0, Quality = Quality.Epic, Probability = 1 });
                storageService.Insert(new FighterName { Name = "Duke Caramel", Position = 0, Quality = Quality.Epic, Probability = 1 });

                storageService.Insert(new FighterName { Name = "Of Popland", Position = 1, Quality = Quality.Epic, Probability = 1 });
                storageService.Insert(new FighterName { Name = "Of Candycity", Position = 1, Quality = Quality.Epic, Probability = 1 });
                storageService.Insert(new FighterName { Name = "Of Cakerton", Position = 1, Quality = Quality.Epic, Probability = 1 });
                storageService.Insert(new FighterName { Name = "Of Gummiway", Position = 1, Quality = Quality.Epic, Probability = 1 });
                storageService.Insert(new FighterName { Name = "Of Puddingham", Position = 1, Quality = Quality.Epic, Probability = 1 });
            }

        }

        /// <summary>
        /// Creates one reward table, "Test Table", and gives it 26 entries with TableId 1. The 25
        /// candy rewards cover each candy number from 1 to 25 exactly once, each with quantity 50,
        /// plus one Common generated recipe. All weights are 1, so the total weight is 26.
        /// </summary>
        private void SeedLootTables(SQLiteConnection storageService)
        {
            {
                storageService.Insert(new ActivityRewardsTable { Name = "Test Table" });
                storageService.Insert(new ActivityReward { Type = RewardType.Candy, CandyType = 8, Quantity = 50, Weight = 1, TableId = 1 });
                storageService.Insert(new ActivityReward { Type = RewardType.Candy, CandyType = 10, Quantity = 50, Weight = 1, TableId = 1 });
                storageService.Insert(new ActivityReward { Type = RewardType.Candy, CandyType = 19, Quantity = 50, Weight = 1, TableId = 1 });
                storageService.Insert(new ActivityReward { Type = RewardType.Candy, CandyType = 7, Quantity = 50, Weight = 1, TableId = 1 });
                storageService.Insert(new ActivityReward { Type = RewardType.Candy, CandyType = 17, Quantity = 50, Weight = 1, TableId = 1 });
                storageService.Insert(new ActivityReward { Type = RewardType.Candy, CandyType = 6, Quantity = 50, Weight = 1, TableId = 1 });
                storageService.Insert(new ActivityReward { Type = RewardType.Candy, CandyType = 3, Quantity = 50, Weight = 1, TableId = 1 });
                storageService.Insert(new ActivityReward { Type = RewardType.Candy, CandyType = 18, Quantity = 50, Weight = 1, TableId = 1 });
                storageService.Insert(new ActivityReward { Type = RewardType.Candy, CandyType = 11, Quantity = 50, Weight = 1, TableId = 1 });
                storageService.Insert(new ActivityReward { Type = RewardType.Candy, CandyType = 5, Quantity = 50, Weight = 1, TableId = 1 });
                storageService.Insert(new ActivityReward { Type = RewardType.Candy, CandyType = 9, Quantity = 50, Weight = 1, TableId = 1 });
                storageService.Insert(new ActivityReward { Type = RewardType.Candy, CandyType = 20, Quantity = 50, Weight = 1, TableId = 1 });
                storageService.Insert(new ActivityReward { Type = RewardType.Candy, CandyType = 21, Quantity = 50, Weight = 1, TableId = 1 });
                storageService.Insert(new ActivityReward { Type = RewardType.Candy, CandyType = 24, Quantity = 50, Weight = 1, TableId = 1 });
                storageService.Insert(new ActivityReward { Type = RewardType.Candy, CandyType = 22, Quantity = 50, Weight = 1, TableId = 1 });
                storageService.Insert(new ActivityReward { Type = RewardType.Candy, CandyType = 2, Quantity = 50, Weight = 1, TableId = 1 });
                storageService.Insert(new ActivityReward { Type = RewardType.Candy, CandyType = 13, Quantity = 50, Weight = 1, TableId = 1 });
                storageService.Insert(new ActivityReward { Type = RewardType.Candy, CandyType = 15, Quantity = 50, Weight = 1, TableId = 1 });
                storageService.Insert(new ActivityReward { Type = RewardType.Candy, CandyType = 1, Quantity = 50, Weight = 1, TableId = 1 });
                storageService.Insert(new ActivityReward { Type = RewardType.Candy, CandyType = 23, Quantity = 50, Weight = 1, TableId = 1 });
                storageService.Insert(new ActivityReward { Type = RewardType.Candy, CandyType = 25, Quantity = 50, Weight = 1, TableId = 1 });
                storageService.Insert(new ActivityReward { Type = RewardType.Candy, CandyType = 16, Quantity = 50, Weight = 1, TableId = 1 });
                storageService.Insert(new ActivityReward { Type = RewardType.Candy, CandyType = 4, Quantity = 50, Weight = 1, TableId = 1 });
                storageService.Insert(new ActivityReward { Type = RewardType.Candy, CandyType = 14, Quantity = 50, Weight = 1, TableId = 1 });
                storageService.Insert(new ActivityReward { Type = RewardType.Candy, CandyType = 12, Quantity = 50, Weight = 1, TableId = 1 });

                // The only non-candy entry: a generated recipe of Common quality, quantity 1, with
                // the same weight as each candy entry.
                storageService.Insert(new ActivityReward { Type = RewardType.GeneratedRecipe, GeneratedRecipeQuality = Quality.Common, Quantity = 1, Weight = 1, TableId = 1 });
            }
        }

        /// <summary>
        /// Three crystal bundles with decimal CHICost prices; larger bundles cost less per crystal.
        /// For example, 0.5 for 10 is 0.05 each, 1.0 for 100 is 0.01 each, and 2.0 for 500 is 0.004
        /// each.
        /// </summary>
        private void SeedCrystalBundles(SQLiteConnection storageService)
        {
            {
                storageService.Insert(new CrystalBundle { Quantity = 10, CHICost = 0.5M });
                storageService.Insert(new CrystalBundle { Quantity = 100, CHICost = 1.0M });
                storageService.Insert(new CrystalBundle { Quantity = 500, CHICost = 2.0M });
            }

        }

        /// <summary>
        /// Adds two more reward tables and one sweetener blueprint. The TableId values 2 and 3
        /// below follow "Test Table" from SeedLootTables as table 1, so the two methods only line
        /// up when they run in that order.
        /// </summary>
        private void SeedSweeteners(SQLiteConnection storageService)
        {
            {
                storageService.Insert(new ActivityRewardsTable { Name = "Sweetener Table 1" });
                storageService.Insert(new ActivityRewardsTable { Name = "Sweetener Table 2" });

                // Table 2 rewards MoveIds 5, 10, 15 and 20, the fifth entry of each of the first
                // four five-move groups in the blueprint insert order.
                storageService.Insert(new ActivityReward { Type = RewardType.Move, MoveId = 5, Quantity = 1, Weight = 1, TableId = 2 });
                storageService.Insert(new ActivityReward { Type = RewardType.Move, MoveId = 10, Quantity = 1, Weight = 1, TableId = 2 });
                storageService.Insert(new ActivityReward { Type = RewardType.Move, MoveId = 15, Quantity = 1, Weight = 1, TableId = 2 });
                storageService.Insert(new ActivityReward { Type = RewardType.Move, MoveId = 20, Quantity = 1, Weight = 1, TableId = 2 });

                // Table 3 rewards MoveIds 4, 9, 14 and 19, the fourth entry of those same four
                // groups. Every entry has quantity 1 and weight 1.
                storageService.Insert(new ActivityReward { Type = RewardType.Move, MoveId = 4, Quantity = 1, Weight = 1, TableId = 3 });
                storageService.Insert(new ActivityReward { Type = RewardType.Move, MoveId = 9, Quantity = 1, Weight = 1, TableId = 3 });
                storageService.Insert(new ActivityReward { Type = RewardType.Move, MoveId = 14, Quantity = 1, Weight = 1, TableId = 3 });
                storageService.Insert(new ActivityReward { Type = RewardType.Move, MoveId = 19, Quantity = 1, Weight = 1, TableId = 3 });

                // A single blueprint with price 2, duration 10 and a required sweetness of
                // Not_Too_Sweet; the choices below refer to it as blueprint 1.
                storageService.Insert(new SweetenerBlueprint { Name = "Test Sweetener", RequiredSweetness = Sweetness.Not_Too_Sweet, Description = "Take it to the next level!", Price = 2, Duration = 10 });

                // Two reward choices for blueprint 1: the first uses table 2 with a base of 2
                // rolls, the second uses table 3 with a base of 3 rolls.
                storageService.Insert(new SweetenerRewardChoice { SweetenerBlueprintId = 1, BaseRollCount = 2, RewardsTableId = 2 });
                storageService.Insert(new SweetenerRewardChoice { SweetenerBlueprintId = 1, BaseRollCount = 3, RewardsTableId = 3 });

                // All six candy rows belong to choice 1 and add up to 23 candy (2+1+4+7+3+6);
                // choice 2 gets no candy rows here.
                storageService.Insert(new SweetenerCandy { SweetenerRewardChoiceId = 1, CandyType = 8, Amount = 2 });
                storageService.Insert(new SweetenerCandy { SweetenerRewardChoiceId = 1, CandyType = 3, Amount = 1 });
                storageService.Insert(new SweetenerCandy { SweetenerRewardChoiceId = 1, CandyType = 20, Amount = 4 });
                storageService.Insert(new SweetenerCandy { SweetenerRewardChoiceId = 1, CandyType = 19, Amount = 7 });
                storageService.Insert(new SweetenerCandy { SweetenerRewardChoiceId = 1, CandyType = 18, Amount = 3 });
                storageService.Insert(new SweetenerCandy { SweetenerRewardChoiceId = 1, CandyType = 2, Amount = 6 });
            }
        }
        #endregion
    }
}
