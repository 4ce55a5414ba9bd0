/*
 * Binds a game to a name-based blockchain wallet node. The game's state is kept in step with the
 * node's block chain by replaying name operations found in blocks as game commands. Initialize
 * sets up the logger, the wallet, the block transporter and the storage that StartGame then reads.
 * StartGame prepares storage, registers command handlers and moves from the last processed block
 * to the node's tip, detecting forks on the way. After that it listens for wallet notifications
 * and starts a timer that batches outbound name updates. Blocks are processed forward (executing
 * updates) or rewound (undoing them in reverse), and each step records a ProcessedBlock row and
 * the last processed height. One mutex serializes command execution between user submissions,
 * notifications, pending-update replay and block processing.
 */
using BitcoinWrapper.Data;
using ChimaeraWrapper.Data;
using ChimaeraPlatform.Internal;
using ChimaeraPlatform.Interfaces;
using ChimaeraPlatform.Models;
using ChimaeraPlatform.Storage;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SQLite;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace ChimaeraPlatform
{
    using Utilities;

    /// <summary>
    /// A core access point to the ChimaeraPlatform (CP) API stack used to bind CP to a deterministic
    /// computation game built atop a Bitcoin derivative blockchain.
    /// </summary>
    public static class Chimaera
    {
        /// <summary>
        /// Called when a new ChimaeraPlayer is loaded as a result of creation or switching
        /// to a player with unsaved progress.
        /// </summary>
        public static event ChimaeraNameDelegate OnPlayerCreated;

        /// <summary>
        /// Called when the underlying data model has been updated.
        /// </summary>
        public static event Action OnModelUpdated;

        /// <summary>
        /// Called when an admin message has been received over the Chimaera network.
        /// </summary>
        public static event Action<string> OnAdminMessageReceived;

        /// <summary>
        /// Called when a command triggers an internal error.
        /// </summary>
        /// <remarks>
        /// This is presented specifically to capture and debug malicious intent, however its
        /// usage is trivial for other purposes.
        /// </remarks>
        public static event Action<string, string> OnCommandError;

        /// <summary>
        /// Called when a blockchain reorganization has detected and is about to begin.
        /// </summary>
        public static event Action OnReorganizationWillStart;

        /// <summary>
        /// Called when a blockchain reorganization has completed.
        /// </summary>
        public static event Action OnReorganizationDidComplete;

        /// <summary>
        /// Called when a block transport operation has failed.
        /// </summary>
        public static event Action OnSyncingFailure;

        /// <summary>
        /// Called when a large sync is about to start.
        /// </summary>
        public static event Action OnLargeSyncStart;

        /// <summary>
        /// Called when a large sync has finished.
        /// </summary>
        public static event Action OnLargeSyncEnd;

        /// <summary>
        /// Height at which cachedNames was last filled. GetLocalNames reuses the cache only while
        /// this is positive, so the negative start value makes the first call query the wallet.
        /// </summary>
        private static int lastCachedNamesBlock = -11;

        /// <summary>
        /// Blocks keyed by hash. GetBlock returns a cached entry only once its NextBlockHash is
        /// known, and FastForward empties the cache before each transport.
        /// </summary>
        private static Dictionary<string, Block> blockCache = new Dictionary<string, Block>();

        /// <summary>
        /// Result of the last wallet name query, filtered to owned player names and this game's own
        /// name.
        /// </summary>
        private static IEnumerable<ChimaeraName> cachedNames;

        /// <summary>
        /// Taken around every block of code that executes commands or toggles Command.IsPending, so
        /// a user submission, a wallet notification and block processing cannot interleave their
        /// command execution.
        /// </summary>
        private static Mutex pendingCommandMutex = new Mutex();

        private static WalletNotificationListener walletNotificationListener;

        /// <summary>
        /// Walks the chain between blocks. CurrentBlockHeight, CurrentBlock and IsTransporting all
        /// read from it.
        /// </summary>
        private static BlockTransporter blockTransporter;

        /// <summary>
        /// Created in StartGame only after a player name has been selected, and disposed by
        /// StopGame.
        /// </summary>
        private static ThreadedTimer nameUpdateTimer;

        #region Public

        /// <summary>
        /// Storage is initialized inside the wallet connection callback, so it is ready only when
        /// the client's ChimaeraPlatformInitialized callback runs. StartGame reads persistent
        /// storage and depends on that point having been reached.
        /// </summary>
        public static void Initialize(IChimaeraClientConfig clientConfig, IStorageServiceSettings storageServiceSettings,
            IWalletSettings walletSettings, ILogger logger = null)
        {
            // When the config supplies no context, the caller's current SynchronizationContext is
            // captured. This is null when Initialize is called from a thread without one.
            MainContext = clientConfig.MainContext ?? SynchronizationContext.Current;
            // The logger is assigned before the first Log call so that call reaches it.
            Logger.logger = logger;
            Logger.Log("[Chimaera] Initializing Chimaera Platform.");

            ClientConfiguration = clientConfig;
            StorageService.Settings = storageServiceSettings;

            blockTransporter = new BlockTransporter();
            walletNotificationListener = new WalletNotificationListener();
            Wallet = new Wallet(walletSettings);

            // Connect to the wallet first, then initialize the storage service.
            Wallet.Connect(() => 
            {
                // Storage is initialized before the client is signalled, so the signal marks
                // storage as usable.
                StorageService.Initialize();
                clientConfig.ChimaeraPlatformInitialized?.Invoke();
            });
        }

        /// <summary>
        /// Starts a ChimaeraPlatform game instance.
        /// </summary>
        /// <typeparam name="T">The type of <see cref="IChimaeraGame"/>-supporting game to instantiate.</typeparam>
        /// <param name="gameConfiguration">
        /// A game configuration containing relevant information regarding how to query and manage state information.
        /// </param>
        /// <returns>The initialized game instance.</returns>
        public static T StartGame<T>(IChimaeraGameConfiguration gameConfiguration) where T : class, IChimaeraGame, new()
        {
            // Subscribed before any transport starts, so every block change during the initial
            // sync reaches Entropy.SetSeed. StopGame removes the same handler.
            BlockTransporter.OnBlockChanged += Entropy.SetSeed;

            GameConfiguration = gameConfiguration;
            Game = new T();

            // Must run before History is read: on a fresh database it inserts the
            // PersistentGameState row and gives the transporter its starting hash.
            PrepareStorageServices(Game);

            // Handlers are cleared and then collected from both the platform assembly and the
            // game's assembly, so commands defined by either are executable.
            CommandExecuter.ResetHandlers();
            CommandExecuter.ScanAssembly(Assembly.GetExecutingAssembly());
            CommandExecuter.ScanAssembly(typeof(T).Assembly);

            var height = Wallet.WithConnector(c => c.GetBlockCount());
            var gameState = History;
            // The highest ProcessedBlock id wins over the recorded height. For example, if the
            // state says 100 and the table's top row is 102, the state object is set to 102.
            var lastProcessedBlockHeight = StorageService.PersistentStorage.Table<ProcessedBlock>().OrderByDescending(t => t.Id).FirstOrDefault();

            if (lastProcessedBlockHeight != null)
            {
                if (lastProcessedBlockHeight.Id != gameState.LastProcessedBlockHeight)
                {
                    gameState.LastProcessedBlockHeight = lastProcessedBlockHeight.Id;
                }
            }

            // The flag is true when blocks remain to sync. For example, a node at 1200 with 1190
            // processed passes true.
            Game.Start(height != gameState.LastProcessedBlockHeight);

            Logger.Log($"[Chimaera] {gameConfiguration.Name} (Game) Started!");

            // wait for large syncs to complete before continue loading.

            Action callback = delegate
            {
                // The listener starts only after the initial transition finishes, so wallet
                // notifications are not handled during the startup sync.
                walletNotificationListener.Start(Wallet.Settings.WalletNotifierAddress);
                walletNotificationListener.OnWalletNotification += HandleOnWalletNotification;
                OnModelUpdated?.Invoke();

                // Name updates begin only after a selected player exists; a first launch may defer
                // this until the client supplies a name.
                DetectFirstTimeLaunch(() =>
                {
                    var interval = TimeSpan.FromSeconds(ClientConfiguration.NameUpdateInterval);
                    // The interval is both the first delay and the period. For example, 30 gives a
                    // first batch after 30 seconds and then one every 30 seconds; each tick only
                    // queues work onto the thread pool.
                    nameUpdateTimer = ThreadedTimer.Create(interval, interval, _ => IssueNameUpdate());

                    Logger.Log($"[Chimaera] Name update timer running: {nameUpdateTimer.IsRunning}");
                });
            };

            Logger.Log($"[Chimaera] Last Processed Block Height: {History.LastProcessedBlockHeight}, Current Block Height: {height}");
            var block = GetBlock(height);
            // Checks the tip block against what was processed, then fast-forwards or reorganizes;
            // the listener and timer setup above runs on completion.
            ValidateBlockTransition(block.Hash).Execute(callback);

            return Game as T;
        }

        /// <summary>
        /// Stops the currently running ChimaeraPlatform game instance.
        /// </summary>
        public static void StopGame()
        {
            BlockTransporter.OnBlockChanged -= Entropy.SetSeed;

            Game?.Stop();
            
            if (walletNotificationListener != null)
            {
                // The handler is removed before Stop, and the field is nulled so a repeated
                // StopGame skips this block.
                walletNotificationListener.OnWalletNotification -= HandleOnWalletNotification;
                walletNotificationListener.Stop();
                walletNotificationListener = null;
            }

            (nameUpdateTimer as IDisposable)?.Dispose();

            Wallet?.Close();

            // Storage is disposed last, after the game, listener, timer and wallet have been shut
            // down.
            StorageService.Dispose();
        }

        /// <summary>
        /// Gets the raw HTTP response payload of the underlying Bitcoin derivative.
        /// </summary>
        /// <remarks>
        /// Optional.
        /// </remarks>
        public static BlockchainInfo BlockchainInfo
        {
            // Before Initialize, when no wallet exists, this yields default(BlockchainInfo)
            // instead of calling the node.
            get => Wallet?.WithConnector(c => c.GetBlockchainInfo()) ?? default(BlockchainInfo);
        }

        public static int CurrentBlockHeight
        {
            get => blockTransporter.CurrentBlockHeight;
        }

        public static bool IsTransporting
        {
            get => blockTransporter.IsTransporting;
        }

        public static bool IsWalletRunning
        {
            get
            {
                // Probes the node with a block count request on the calling thread; any exception
                // counts as not running.
                try
                {
                    Wallet.WithConnector(c => c.GetBlockCount());
                    return true;
                }
                catch
                {
                    return false;
                }
            }
        }

        public static int PendingCommandCount
        {
            // Reports 0 until persistent storage exists, so CommandBuilder is not consulted before
            // storage setup.
            get => StorageService.PersistentStorage == null ? 0 : CommandBuilder.CommandCount;
        }

        public static decimal CHIBalance
        {
            get
            {
                // A blocking node call; any connector exception propagates to the caller.
                return Wallet.WithConnector(c => c.GetBalance());
            }
        }

        /// <summary>
        /// Gets the wallet balance in CHI and calls the specified callback with the result. This method is the
        /// non-blocking version of <see cref="CHIBalance" />, which will block the game thread until the balance
        /// is retrieved.
        /// </summary>
        /// <param name="callback">The callback to call with the balance result.</param>
        public static void GetCHIBalanceAsync(Action<decimal> callback)
        {
            // Runs on a thread-pool thread, and the callback is invoked there too, not on
            // MainContext.
            ThreadPool.QueueUserWorkItem(_ =>
            {
                try
                {
                    callback(Wallet.WithConnector(c => c.GetBalance()));
                }
                catch
                {
                    // Any failure is reported as a zero balance, so callers cannot tell an error
                    // from an empty wallet.
                    callback(decimal.Zero);
                }
            });
        }

        public static void PurchaseChi(double amount)
        {
            throw new NotImplementedException("Purchase of CHI has not been implemented.");
        }

        public static void IssueAdminMessage(string message)
        {
            Command.Submit(ChimaeraCommand.TransmitAdminMessage, message);
        }

        public static void RegisterName(string name, Command command)
        {
            // The command is wrapped as a one-item CommandMessage under the Game field of a
            // NameUpdateMessage. It is serialized with CommandBuilder's settings and becomes the
            // name's initial value.
            var message = new CommandMessage { Commands = new List<Command> { command } };
            var update = new NameUpdateMessage { Game = message };
            var value = JsonConvert.SerializeObject(update, Formatting.None, CommandBuilder.SerializerSettings);

            // NameRegister receives the name exactly as given, while SetSelectedName below adds
            // the "p/" prefix when the name lacks "p/" or "g/". For example, "alice" is registered
            // as given but selected as "p/alice".
            Wallet.WithConnector(c => c.NameRegister(name, value));
            SetSelectedName(name);
        }

        public static bool GetNameExists(string name)
        {
            // Player names are looked up with the "p/" prefix. For example, "alice" becomes
            // "p/alice", and "p/alice" is left unchanged.
            if (!name.StartsWith("p/", StringComparison.Ordinal)) name = $"p/{name}";
            try
            {
                // Any error from NameShow, including a name the node does not know, is treated as
                // the name not existing.
                return Wallet.WithConnector(c => c.NameShow(name)) != null;
            }
            catch
            {
                return false;
            }
        }

        public static IEnumerable<ChimaeraName> GetLocalNames()
        {
            // The cache lasts ten blocks. For example, names cached at height 500 are reused
            // through 509 and requeried at 510.
            if (lastCachedNamesBlock > 0 && lastCachedNamesBlock + 10 > CurrentBlockHeight)
            {
                return cachedNames;
            }

            // Keeps names this wallet owns that are either player names ("p/") or this game's own
            // "g/<GameId>" name.
            cachedNames = Wallet.WithConnector(c => c.GetNameList()
                .Where(n => n.IsMine && (n.Name.StartsWith("p/") || n.Name == $"g/{Game.State.GameId}")));

            lastCachedNamesBlock = CurrentBlockHeight;
            return cachedNames;
        }

        public static void SetSelectedName(string name)
        {
            // Null or empty names leave the current selection untouched.
            if (string.IsNullOrEmpty(name)) return;

            // Names already carrying "p/" or "g/" are kept, and anything else is treated as a
            // player name.
            if (!name.StartsWith("p/", StringComparison.Ordinal) && !name.StartsWith("g/", StringComparison.Ordinal))
                name = $"p/{name}";

            var gameState = History;
            gameState.SelectedChimaeraName = name;
            // The selection is persisted before the player lookup, which inserts a player row and
            // may raise OnPlayerCreated when the name is new.
            gameState.Save();
            
            GetOrCreatePlayer(name);
        }

        public static string GetSelectedName()
        {
            return History.SelectedChimaeraName;
        }

        public static void SendAdminMessage(string message)
        {
            Command.Submit(ChimaeraCommand.TransmitAdminMessage, message);
        }

        public static void SetMinimumGameVersion(int version)
        {
            // The version change travels as a command; MinimumRequiredGameVersion reads the
            // persisted state, not the submitted value.
            Command.Submit(ChimaeraCommand.UpdateMinimumGameVersion, version);
        }

        public static int MinimumRequiredGameVersion
        {
            get => History.MinimumRequiredGameVersion;
        }

        public static void StartLargeSync()
        {
            // Only raises the event; no syncing is started or stopped here.
            OnLargeSyncStart?.Invoke();
        }

        public static void StopLargeSync()
        {
            OnLargeSyncEnd?.Invoke();
        }

        #endregion

        internal static SynchronizationContext MainContext { get; private set; }

        internal static Block CurrentBlock
        {
            get => blockTransporter.CurrentBlock;
        }

        internal static ChimaeraPlayer CurrentPlayer
        {
            // Looked up on each access by the persisted selection, creating the player row on
            // demand. The result is null when no name is selected.
            get => GetOrCreatePlayer(History.SelectedChimaeraName);
        }

        internal static IChimaeraClientConfig ClientConfiguration { get; private set; }

        internal static IChimaeraGame Game { get; set; }

        internal static IChimaeraGameConfiguration GameConfiguration { get; private set; }

        public static Wallet Wallet { get; private set; }

        internal static PersistentGameState History
        {
            get
            {
                try
                {
                    // Reads the state row with id 1. Any failure, such as storage not yet
                    // initialized, yields null instead of throwing.
                    return StorageService.Single<PersistentGameState>(1, false);
                }
                catch
                {
                    return null;
                }
            }
        }

        internal static void ExecuteBlockTransitionIntent(BlockTransitionIntent intent, Action onComplete = null)
        {
            // After the chain walk, unconfirmed updates and locally queued commands are replayed
            // over the confirmed state before listeners and onComplete are told.
            Action callback = delegate
            {
                ProcessPendingUpdates();
                OnModelUpdated?.Invoke();

                onComplete?.Invoke();
            };

            // A detected fork needs undoing before moving forward; otherwise the intent is a plain
            // forward walk to the tip.
            if (intent.isForkDetected)
            {
                PerformBlockchainReorganization(intent, callback);
            }
            else
            {
                // The current block is processed first when it has not been yet: the starting block.
                FastForward(intent.tipHash, callback, History.LastProcessedBlockHeight < CurrentBlockHeight);
            }
        }

        internal static Block GetBlock(string hash)
        {
            var sw = new Stopwatch();
            sw.Start();

            try
            {
                Block block = null;
                // A cached block without NextBlockHash is refetched, so a block that was the tip
                // when cached gains its successor link once one exists.
                if (blockCache.ContainsKey(hash))
                {
                    block = blockCache[hash];
                    if (!string.IsNullOrEmpty(block.NextBlockHash))
                        return block;
                }

                block = Wallet.WithConnector(c => c.GetBlockVerbose(hash));
                // The cache entry is overwritten with the fresh copy, including after a refetch of
                // a cached tip block.
                blockCache[hash] = block;
                return block;
            }
            finally
            {
                sw.Stop();
                // Timing is recorded in finally, so failed lookups are measured too.
                CommandExecuter.AddStat("GetBlock", sw);
            }
        }

        internal static void ClearBlockCache()
        {
            blockCache.Clear();
        }

        internal static Block GetBlock(int height)
        {
            var sw = new Stopwatch();
            sw.Start();

            try
            {
                // Resolves the hash at that height on the node and reuses the hash-based cache.
                // Any failure, such as a height above the tip, yields null.
                return GetBlock(Wallet.WithConnector(c => c.GetBlockhash(height)));
            }
            catch
            {
                return null;
            }
            finally
            {
                sw.Stop();
                CommandExecuter.AddStat("GetBlockByHeight", sw);
            }
        }

        internal static ChimaeraPlayer GetOrCreatePlayer(string name, bool notifyGame = true)
        {
            // With no name there is no player, so callers such as CurrentPlayer get null.
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            var player = StorageService.Single<ChimaeraPlayer>(name, false, false);
            if (player == null)
            {
                // New players get the name as Id. OnPlayerCreated fires only on this creation path
                // and only when notifyGame is true.
                player = new ChimaeraPlayer { Id = name }.Insert<ChimaeraPlayer>();
                Logger.Log($"[Chimaera] Created {player}");

                if (notifyGame) OnPlayerCreated?.Invoke(player);
            }

            return player;
        }

        internal static void HandleAdminMessage(string message)
        {
            OnAdminMessageReceived?.Invoke(message);
        }

        internal static void HandleCommandError(string command, string message)
        {
            OnCommandError?.Invoke(command, message);
        }

        /// <summary>
        /// Traverses all pending name updates and issues one batch update. This is
        /// the controlling logic for accumulating outbound operations before
        /// consuming gas on a name update transaction.
        /// 
        /// Each ChimaeraPlayer has a keys which contain the updates for a single game
        /// instance. Each key is updated atomically and sequentially. All pending keys
        /// are finally updated in a single transaction after the last key is applied,
        /// allowing for cost optimization.
        /// </summary>
        internal static void IssueNameUpdate()
        {
            // The whole batch runs on a thread-pool thread. Each name is handled in its own try,
            // so one failing name does not stop the rest.
            ThreadPool.QueueUserWorkItem(_ =>
            {
                foreach (var name in GetLocalNames())
                {
                    try
                    {
                        if (string.IsNullOrEmpty(name.Name)) continue;
                        // A name is skipped when nothing was built for it, when the wallet already
                        // has an unconfirmed update for it, or when the built value is empty.
                        if (!CommandBuilder.HasValueForName(name.Name)) continue;
                        if (Wallet.WithConnector(c => c.GetIsUpdatePendingForName(name.Name))) continue;

                        var outboundUpdate = CommandBuilder.GetValueForNameUpdate(name.Name);
                        if (string.IsNullOrEmpty(outboundUpdate.value)) continue;

                        JObject sendCoinsMessage = null;
                        // A positive cost adds a sendCoins object that maps the game's configured
                        // wallet address to the cost, so the update also pays the game. For
                        // example, a cost of 2 yields {"sendCoins":{"<address>":2}}.
                        if (outboundUpdate.cost > decimal.Zero)
                        {
                            sendCoinsMessage = new JObject();
                            sendCoinsMessage["sendCoins"] = new JObject();
                            sendCoinsMessage["sendCoins"][Game.State.GetConfigurationValue<string>("WalletAddress")] = outboundUpdate.cost;
                            Logger.Log($"[Chimaera] Issuing name update for {outboundUpdate.name} ({outboundUpdate.cost}CHI): {outboundUpdate.value}");
                        }
                        else
                        {
                            Logger.Log($"[Chimaera] Issuing name update for {outboundUpdate.name}: {outboundUpdate.value}");
                        }
                        Wallet.WithConnector(c => c.NameUpdate(outboundUpdate.name, outboundUpdate.value, sendCoinsMessage));
                        // Reached only when NameUpdate returns; if it throws, Clear is skipped and
                        // the built values remain for the next timer tick.
                        CommandBuilder.Clear();
                    }
                    catch (Exception ex)
                    {
                        Logger.LogException(ex);
                        Logger.LogError("[Chimaera] Failed to issue name updates.");
                    }
                }
            });
        }

        /// <summary>
        /// Submits a command for later execution, executing it immediately for responsive
        /// UI updates.
        /// </summary>
        internal static void SubmitCommand(Command command)
        {
            pendingCommandMutex.WaitOne();
            try
            {
                // IsPending is set while the command runs, marking its execution as an unconfirmed
                // local one.
                Command.IsPending = true;
                // Only a command that TrySubmit accepts is stored as a QueuedCommand for the
                // current player and announced through OnModelUpdated.
                if (CommandExecuter.TrySubmit(ChimaeraPlayer.Current, command))
                {
                    var queuedCommand = QueuedCommand.FromCommand(command, ChimaeraPlayer.Current.Name);
                    StorageService.PersistentStorage.Insert(queuedCommand);
                    OnModelUpdated?.Invoke();
                }
            }
            finally
            {
                // The flag and mutex are reset in finally, so a throwing command cannot leave
                // later executions blocked or marked pending.
                Command.IsPending = false;
                pendingCommandMutex.ReleaseMutex();
            }
        }

        internal static void OnTransportSyncingFailure()
        {
            OnSyncingFailure?.Invoke();
        }

        #region Private

        private static void HandleOnWalletNotification(WalletNotificationAction action, string message)
        {
            // Notifications arriving mid-transport are dropped. A skipped block is covered at the
            // next block notification, because validation fast-forwards over any gap.
            if (IsTransporting) return;

            switch (action)
            {
                case WalletNotificationAction.Block:
                    // Pending state is reset before the new block's transition is validated and
                    // run, and pending updates are replayed when it completes.
                    StorageService.ResetPending();
                    ValidateBlockTransition(message).Execute(null);
                    break;

                case WalletNotificationAction.Wallet:
                    // Another party's transaction seen by the wallet. Only transactions with more
                    // than one output are examined.
                    var transaction = Wallet.WithConnector(c => c.DecodeRawTransaction(message));
                    if (transaction.Vout.Count > 1)
                    {
                        pendingCommandMutex.WaitOne();
                        try
                        {
                            Command.IsPending = true;

                            var update = transaction.Vout.Select(v => v.ScriptPubKey.NameOp).FirstOrDefault(o => o != null);
                            // Names this wallet owns are skipped here; only another party's name
                            // operation is executed as pending.
                            if (update != null && !GetLocalNames().Any(n => n.Name == update.Name))
                            {
                                var wallet = Game.State.GetConfigurationValue<string>("WalletAddress");
                                // The amount paid to the game's wallet address is passed along, or
                                // zero when no output pays it.
                                var walletVout = transaction.Vout.FirstOrDefault(v => v.ScriptPubKey.Addresses.Contains(wallet));
                                var valueForWallet = decimal.Zero;
                                if (walletVout != null)
                                    valueForWallet = walletVout.Value;

                                update.Txid = transaction.TxId;
                                CommandExecuter.ProcessNameUpdate(update, CommandExecuter.ExecutePending, valueForWallet);
                                OnModelUpdated?.Invoke();
                            }
                        }
                        finally
                        {
                            Command.IsPending = false;
                            pendingCommandMutex.ReleaseMutex();
                        }
                    }
                    break;
            }
        }

        private static IStorageService ConnectToStorageService(IStorageServiceSettings settings)
        {            
            return new SqliteStorageService(settings);
        }

        private static void DetectFirstTimeLaunch(Action callback)
        {
            // With no selected name, the client's FirstLaunchDelegate is asked for one. If no
            // delegate is configured, the callback is not invoked and the name update timer is not
            // started.
            if (string.IsNullOrEmpty(History.SelectedChimaeraName))
            {
                ClientConfiguration.FirstLaunchDelegate?.Invoke(firstTimeConfig =>
                {
                    if (string.IsNullOrEmpty(firstTimeConfig.playerName))
                    {
                        Logger.LogError("[Chimaera] FTUE failed to provide a player name to create.");
                        // An empty player name re-enters this method, which invokes the delegate
                        // again.
                        DetectFirstTimeLaunch(callback);
                    }
                    else
                    {
                        SetSelectedName(firstTimeConfig.playerName);
                        callback?.Invoke();
                    }
                });
            }
            else
            {
                callback?.Invoke();
            }
        }

        /// <summary>
        /// Fast forwards from where the client's last processed block is to the target.
        /// </summary>
        private static void FastForward(string targetHash, Action callback, bool processFirstBlock = false)
        {
            // The cache is cleared so blocks fetched during this walk are current. Each step then
            // processes the transporter's block in FastForward phase, which neither logs nor
            // raises OnModelUpdated per block.
            ClearBlockCache();

            blockTransporter.TransportTo(targetHash, processFirstBlock)
                .OnProgress(t => ProcessBlock(t.CurrentBlock, BlockProcessPhase.FastForward))
                .OnCompleted(delegate { callback?.Invoke(); }).Start();
        }

        private static void PerformBlockchainReorganization(BlockTransitionIntent intent, Action callback = null)
        {
            if (!intent.isForkDetected) return;

            Logger.Log("[Chimaera] Begining blockchain reorganization.");
            // Listeners hear of the start before storage is rewound or rebuilt. Completion raises
            // OnReorganizationDidComplete, then OnModelUpdated, then the caller's callback.
            OnReorganizationWillStart?.Invoke();

            Action onReorganizationComplete = delegate
            {
                OnReorganizationDidComplete?.Invoke();
                OnModelUpdated?.Invoke();
                callback?.Invoke();
            };

            // The fast-forward passes processFirstBlock as true, so the block the transporter
            // starts from is processed as well.
            Action fastForwardToTip = () => FastForward(intent.tipHash, onReorganizationComplete, true);
            if (intent.isUnrecoverable)
            {
                // the reorganization was beyond our ability to recover from; rebuild the database.
                RebuildDatabase();
                fastForwardToTip();
            }
            else
            {
                // Recoverable forks undo blocks back to the common ancestor, then move forward
                // along the new branch to the tip.
                Rewind(intent.commonHash, fastForwardToTip);
            }
        }

        private static void PrepareStorageServices(IChimaeraGame game)
        {
            var storageService = StorageService.PersistentStorage;

            try
            {
                // Reuse path: First throws when no state row exists, and a missing ProcessedBlock
                // row throws on lastBlock.Hash. Either case falls through to building fresh
                // storage.
                var state = storageService.Table<PersistentGameState>().First();
                // Table creation or migration runs in a transaction, so a failed migration does
                // not leave schema changes half applied.
                storageService.RunInTransaction(() => game.CreateOrMigrateTables(storageService));

                var lastBlock = StorageService.Single<ProcessedBlock>(state.LastProcessedBlockHeight, false, false);
                blockTransporter.Initialize(lastBlock.Hash);
            }
            catch
            {
                Logger.Log("[Chimaera] Initializing storage service.");
                // no usable stored state; create a fresh database.
                storageService.RunInTransaction(() =>
                {
                    game.CreateOrMigrateTables(storageService);

                    var currentBlock = GetBlock(Wallet.Settings.UseTestnet
                        ? ClientConfiguration.TestNetStartingHeight
                        : ClientConfiguration.StartingHeight);
                    // The recorded height is one below the configured starting block, and the
                    // transporter starts at that block. For example, a start of 2000 records 1999,
                    // so the starting block itself is processed first.
                    storageService.Insert(new PersistentGameState { LastProcessedBlockHeight = currentBlock.Height - 1 });
                    blockTransporter.Initialize(currentBlock.Hash);

                    // The game seeds its storage inside the same transaction as the state row.
                    game.InitializeStorageService(storageService);
                });

                Logger.Log("[Chimaera] Storage service initialization complete.");
            }
        }

        private static void ProcessPendingUpdates()
        {
            // The pending list is fetched from the node before the mutex is taken, so the network
            // round trip does not hold up other command execution.
            var pendingCommands = Wallet.WithConnector(c => c.GetNamePending()).ToList();

            pendingCommandMutex.WaitOne();
            try
            {
                Command.IsPending = true;

                if (pendingCommands.Any())
                {
                    Logger.Log($"[Chimaera] Processing {pendingCommands.Count} pending updates.");
                    // Unconfirmed network updates run before locally queued commands, so local
                    // commands are reapplied on top of everyone else's pending changes.
                    pendingCommands.ForEach(u => CommandExecuter.ProcessNameUpdate(u, CommandExecuter.ExecutePending));
                }

                var localCommands = CommandBuilder.QueuedCommands.ToList();

                if (localCommands.Count > 0)
                {
                    Logger.Log($"[Chimaera] Re-executing {localCommands.Count} queued commands.");
                    // Each queued command runs for its own stored target player, not the current
                    // player.
                    localCommands.ForEach((c) => CommandExecuter.ExecutePending(c.TargetPlayer, c.ToCommand()));
                }
            }
            finally
            {
                Command.IsPending = false;
                pendingCommandMutex.ReleaseMutex();
            }
        }

        private static void ProcessBlock(Block block, BlockProcessPhase phase = BlockProcessPhase.Normal)
        {
            pendingCommandMutex.WaitOne();
            try
            {
                // ignore the first transaction; it is always the miner reward transaction.
                var transactions = block.Tx.Skip(1);
                // Only Normal-phase blocks are logged; FastForward stays quiet to keep bulk syncs
                // from logging every block.
                if (phase == BlockProcessPhase.Normal)
                {
                    Logger.Log($"[Chimaera] Process block {block.Height}");
                }

                CommandExecutionDelegate executor;
                switch (phase)
                {
                    // Normal and FastForward both land here: the game processes the block's
                    // activities, then name operations are applied as updates.
                    default:
                        Game.ProcessActivities(block);
                        executor = CommandExecuter.ExecuteUpdate;
                        break;

                    case BlockProcessPhase.Rewind:
                        executor = CommandExecuter.ExecuteUndo;
                        // Undo runs over transactions in reverse order, so later effects are
                        // undone before earlier ones.
                        transactions = transactions.Reverse();

                        // IsReorganizing stays set while undo commands execute and is reset after
                        // storage is updated.
                        Command.IsReorganizing = true;
                        break;
                }

                var wallet = Game.State.GetConfigurationValue<string>("WalletAddress");
                foreach (var tx in transactions)
                {
                    // Only the first name operation among a transaction's outputs is executed.
                    var nameOperation = tx.Vout.Select(v => v.ScriptPubKey.NameOp).FirstOrDefault(o => o != null);
                    if (nameOperation != null)
                    {
                        var walletVout = tx.Vout.FirstOrDefault(v => v.ScriptPubKey.Addresses.Contains(wallet));
                        var valueForWallet = decimal.Zero;
                        if (walletVout != null)
                            valueForWallet = walletVout.Value;

                        nameOperation.Txid = tx.TxId;
                        CommandExecuter.ProcessNameUpdate(nameOperation, executor, valueForWallet);
                    }
                }

                StorageService.RunInTransaction(() =>
                {
                    var gameState = History;
                    // Pruning keeps the latest RetainedHistoryLength heights. With 100 and block
                    // 5000, cutoff is 4900; a length of 0 sets cutoff to -1 and skips pruning.
                    var cutoff = block.Height - ClientConfiguration.RetainedHistoryLength;
                    if (ClientConfiguration.RetainedHistoryLength == 0) cutoff = -1;
                    switch (phase)
                    {
                        default:
                            // Forward bookkeeping: the new block is recorded, the previously
                            // processed block is linked to it, and the row that has just left the
                            // history window is deleted. For example, with 100 retained and 4999
                            // last processed, row 4899 is deleted.
                            new ProcessedBlock { Id = block.Height, Hash = block.Hash, PreviousBlockHash = block.PreviousBlockHash }.Insert();
                            StorageService.Single<ProcessedBlock>(gameState.LastProcessedBlockHeight, false, false).Update(b => b.NextHash = block.Hash);
                            if (ClientConfiguration.RetainedHistoryLength != 0) StorageService.Single<ProcessedBlock>(gameState.LastProcessedBlockHeight - ClientConfiguration.RetainedHistoryLength, false, false).Delete();
                            // The new last height is set after the lines above, which read the
                            // previous value.
                            gameState.Update(h => h.LastProcessedBlockHeight = block.Height);
                            if (cutoff > -1) Game.DestroyRowsOlderThan(cutoff, StorageService.PersistentStorage);
                            break;

                        case BlockProcessPhase.Rewind:
                            // Rewind bookkeeping: the block's row is removed, its predecessor
                            // loses its NextHash, and the last processed height drops by one.
                            StorageService.Single<ProcessedBlock>(block.Height, false, false)?.Destroy();
                            StorageService.Single<ProcessedBlock>(block.Height - 1, false, false).Update(b => b.NextHash = null);
                            gameState.Update(h => h.LastProcessedBlockHeight = block.Height - 1);
                            break;
                    }
                });

                // The game reverses its activities only after the storage bookkeeping for the
                // rewound block is committed.
                if (phase == BlockProcessPhase.Rewind) Game.ReverseActivities(block);

                Command.IsReorganizing = false;
            }
            finally
            {
                pendingCommandMutex.ReleaseMutex();
            }

            // Listeners are notified outside the mutex, and only for Normal-phase blocks.
            if (phase == BlockProcessPhase.Normal)
            {
                OnModelUpdated?.Invoke();
            }
        }

        private static void RebuildDatabase()
        {
            // The selection is read before the database is deleted, since it is stored there.
            var selectedName = GetSelectedName();
            StorageService.DeleteDatabase();

            // We cannot guarantee that the reorganized fork is a superset of the previous chain.
            // This would corrupt the storage service. Instead we need to delete the existing
            // storage service and allow a new one to be created during our reorg phase.

            StorageService.Initialize();
            // With no state row in the new database, this takes the fresh path and restarts from
            // the configured starting block.
            PrepareStorageServices(Game);
            // Restores the selection in the new database, which also recreates the player row.
            SetSelectedName(selectedName);
        }

        private static void Rewind(string commonHash, Action callback)
        {
            // Any running transport is stopped first. The transporter then walks back to the
            // common block, undoing each block it passes in Rewind phase.
            blockTransporter.StopTransporting()
                            .TransportTo(commonHash)
                            .OnProgress(t => ProcessBlock(t.CurrentBlock, BlockProcessPhase.Rewind))
                            .OnCompleted(t =>
                            {
                                // A span of zero means no blocks were walked, because the
                                // transporter was already at the common block.
                                if (t.Span == 0) Logger.Log($"[Chimaera] Skipping Rewind; already where we want to be.");
                                callback?.Invoke();
                            }).Start();
        }

        // Given the known block hash, calculate the blockchain intent based on what we know of blocks to detect forks.
        private static BlockTransitionIntent ValidateBlockTransition(string hash)
        {
            // Decides between a plain forward walk, a fork with a common ancestor, and an
            // unrecoverable fork, using stored ProcessedBlock rows and the node's current chain.
            var lastProcessedBlock = History.LastProcessedBlockHeight;
            var intent = BlockTransitionIntent.To(hash);

            // nothing processed beyond the starting block? return what we can!
            if (lastProcessedBlock <= (Wallet.Settings.UseTestnet ? ClientConfiguration.TestNetStartingHeight : ClientConfiguration.StartingHeight))
                return intent;

            // target is the starting block? return what we can!
            var block = GetBlock(hash);
            if (block.Height == (Wallet.Settings.UseTestnet ? ClientConfiguration.TestNetStartingHeight : ClientConfiguration.StartingHeight))
                return intent;

            // A length of 0 keeps every processed block, so the search reaches the starting block.
            var minimumKnownHeight = ClientConfiguration.RetainedHistoryLength == 0 ? (Wallet.Settings.UseTestnet ? ClientConfiguration.TestNetStartingHeight : ClientConfiguration.StartingHeight) : lastProcessedBlock - ClientConfiguration.RetainedHistoryLength;

            // if we're testing, and a simulated fork was requested we need to start fast forwarding
            // from the known fork blockchain hash.
            if (Wallet.Settings.SimulateFork && !string.IsNullOrEmpty(Wallet.Settings.SimulatedForkBlockHash))
            {
                var forkedBlock = GetBlock(Wallet.Settings.SimulatedForkBlockHash);
                // A simulated fork below the last processed block is handled like a real one:
                // beyond the retained window it is unrecoverable; otherwise the flag is cleared
                // and the fork is placed at that block.
                if (forkedBlock.Height < lastProcessedBlock)
                {
                    if (forkedBlock.Height < minimumKnownHeight)
                    {
                        return intent.Unrecoverable();
                    }
                    else
                    {
                        Wallet.Settings.SimulateFork = false;
                        Logger.LogWarning($"[ForkDetection] A simulated blockchain reorganization occurred at block {Wallet.Settings.SimulatedForkBlockHash}. Resetting simulated flag.");
                        return BlockTransitionIntent.To(hash).ForkedAt(Wallet.Settings.SimulatedForkBlockHash);
                    }
                }
            }

            var chimaeraBlock = StorageService.Single<ProcessedBlock>(lastProcessedBlock, false, false);
            if (block == null) Logger.LogError($"target Block is null! {hash}");
            if (chimaeraBlock == null) Logger.LogError($"last processed block is null! {lastProcessedBlock}");

            // The target directly extends the last processed block, so no fork check is needed.
            if (block.PreviousBlockHash == chimaeraBlock.Hash)
            {
                return intent;
            }

            // A stored block is canonical when the node's block at the same height has the same
            // hash. A failed lookup returns null and counts as not canonical.
            Func<ProcessedBlock, bool> isCanonicalBlock = b => b.Hash == GetBlock(b.Id)?.Hash;
            // The last processed block is still on the node's chain, so blocks were only missed
            // and a forward walk covers them.
            if (isCanonicalBlock(chimaeraBlock))
            {
                // the last processed block is still canonical; blocks were only missed, so fast forward.
                return intent;
            }

            Logger.LogWarning($"[ForkDetection] A blockchain reorganization has occurred; searching for first common block.");

            // validate processed block history against canonical history to find common ancestor
            for (int height = chimaeraBlock.Id; height > minimumKnownHeight; height--)
            {
                Logger.Log($"[ForkDetection] Checking that block {height} is not an orphan.");
                // Walks stored blocks downward from the last processed one; the first that is
                // still canonical becomes the common ancestor for rewinding.
                var processedBlock = StorageService.Single<ProcessedBlock>(height, false, false);
                if (isCanonicalBlock(processedBlock))
                {
                    Logger.LogWarning($"[ForkDetection] Reorganization occurred at block height {height}.");
                    return intent.ForkedAt(processedBlock.Hash);
                }
            }

            Logger.Log($"[ValidateBlockTransition] Fork occured beyond our ability to recover from. Database rebuild required.");
            // No stored block within the retained window is still canonical, so storage must be
            // rebuilt from the starting block.
            return intent.Unrecoverable();
        }

        #endregion
    }
}
