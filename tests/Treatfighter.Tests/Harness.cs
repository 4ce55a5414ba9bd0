using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using ChimaeraPlatform;
using ChimaeraPlatform.Interfaces;
using ChimaeraPlatform.Models;
using ChimaeraPlatform.Storage;
using Newtonsoft.Json;
using Treatfighter.Models;
using TreatFighterCalculator.Models;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Treatfighter.Tests
{
    /// <summary>
    /// A main-thread context that the test thread pumps, as the host's frame loop does.
    /// </summary>
    public class PumpedContext : SynchronizationContext
    {
        readonly ConcurrentQueue<(SendOrPostCallback, object)> queue = new ConcurrentQueue<(SendOrPostCallback, object)>();

        public override void Post(SendOrPostCallback d, object state) => queue.Enqueue((d, state));

        public bool Pump()
        {
            var ran = false;
            while (queue.TryDequeue(out var item)) { item.Item1(item.Item2); ran = true; }
            return ran;
        }
    }

    public class GameConfiguration : IChimaeraGameConfiguration
    {
        public string Name => "TreatFighter";
        public string Identifier => "tftr";
    }

    public class TestLogger : ILogger
    {
        public readonly List<string> Lines = new List<string>();
        void Add(string level, object message) { lock (Lines) Lines.Add($"{level} {message}"); }
        public void Debug(object message) => Add("debug", message);
        public void Log(object message) => Add("log", message);
        public void LogWarning(object message) => Add("warning", message);
        public void LogError(object message) => Add("error", message);
        public void LogException(Exception exception) => Add("exception", exception);
    }

    /// <summary>
    /// The wallet node stand-in on free loopback ports and the platform started against it with
    /// the real game, as the client starts them: initialize, start the game, answer the first
    /// launch with the player name and register that name.
    /// </summary>
    public sealed class Platform : IDisposable
    {
        public readonly ChimaeraNode.Node Node;
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "tftr-test-" + Guid.NewGuid().ToString("N"));
        public readonly PumpedContext Context = new PumpedContext();
        public readonly TestLogger Log = new TestLogger();
        public readonly ChimaeraClientConfiguration Client;
        public readonly WalletSettings Wallet;
        public TreatfighterGame Game { get; private set; }

        public Platform(int retainedHistoryLength = 10, int nameUpdateInterval = 3600)
        {
            SynchronizationContext.SetSynchronizationContext(Context);
            Directory.CreateDirectory(Folder);
            int port = FreePort(), zmqPort = FreePort();
            Node = new ChimaeraNode.Node(port, $"tcp://127.0.0.1:{zmqPort}", Path.Combine(Folder, "node"), "user", "password");
            Node.Start();
            Node.Mine(2);

            Client = new ChimaeraClientConfiguration
            {
                startingHeight = 1,
                nameUpdateInterval = nameUpdateInterval,
                retainedHistoryLength = retainedHistoryLength,
                applicationPlatform = ApplicationPlatform.Linux,
                MainContext = Context,
            };
            Wallet = new WalletSettings
            {
                host = $"127.0.0.1:{port}",
                username = "user",
                password = "password",
                forceUserCredentials = true,
                walletNotifierAddress = $"tcp://127.0.0.1:{zmqPort}",
                retryInterval = 0.1f,
            };
        }

        public TreatfighterGameState State => Game.State;

        /// <summary>Initializes the platform, starts the game and syncs to the node's tip.</summary>
        public Platform Start(string player = "alice", bool register = false)
        {
            try
            {
                Starting(player);
                if (register) Register(player);
                return this;
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        void Starting(string player)
        {
            var initialized = false;
            Client.ChimaeraPlatformInitialized = () => initialized = true;
            Client.FirstLaunchDelegate = callback => callback(new FirstLaunchConfiguration { playerName = player });
            Chimaera.Initialize(Client, new StorageServiceSettings { folder = Folder }, Wallet, Log);
            RunUntil(() => initialized);
            Game = Chimaera.StartGame<TreatfighterGame>(new GameConfiguration());
            Sync();
            // A ZMQ publisher drops what it sends before a new subscription reaches it, so blocks
            // are mined until one is heard.
            for (var i = 0; ; i++)
            {
                Node.Mine(1);
                try { RunUntil(() => !Chimaera.IsTransporting && Chimaera.CurrentBlockHeight == Node.GetBlockCount(), 2); break; }
                catch (TimeoutException) when (i < 10) { }
            }
        }

        /// <summary>Starts the game and registers the player, whose registration initializes it.</summary>
        public Platform StartWithPlayer(string player = "alice") => Start(player, true);

        /// <summary>
        /// Registers a name as the client does and mines it. Ten more blocks let the platform's
        /// cached name list pick the new name up.
        /// </summary>
        public void Register(string player)
        {
            State.RegisterNewPlayer(player);
            Mine(11);
        }

        /// <summary>
        /// Mines blocks one at a time, each processed before the next: the platform drops the
        /// notifications that arrive while it transports.
        /// </summary>
        public void Mine(int blocks = 1)
        {
            for (var i = 0; i < blocks; i++)
            {
                Node.Mine(1);
                Sync();
            }
        }

        /// <summary>Waits until the platform has processed the node's tip.</summary>
        public void Sync() => RunUntil(() => !Chimaera.IsTransporting && Chimaera.CurrentBlockHeight == Node.GetBlockCount());

        /// <summary>
        /// Sends the queued commands in name updates, as the name update timer does, and mines them.
        /// As the timer, it sends a name's low-priority commands (claims, FTUE steps) only along
        /// with a command of priority 0 or more.
        /// </summary>
        public void Confirm()
        {
            var names = CommandBuilder.QueuedCommands.Where(c => c.Priority >= 0).Select(c => c.Name).Distinct().ToList();
            Chimaera.IssueNameUpdate();
            // The timer's thread shares the database connection with this one, so nothing here
            // touches the database, or pumps the callbacks that do, until its work is done: its
            // updates reach the node, then it clears what it sent.
            var sent = typeof(CommandBuilder).GetField("ProcessedQueuedCommands", BindingFlags.NonPublic | BindingFlags.Static);
            var end = DateTime.UtcNow.AddSeconds(30);
            while (!names.All(n => Node.NamePending().Any(u => (string)u["name"] == n)) || ((List<QueuedCommand>)sent.GetValue(null)).Count > 0)
            {
                if (DateTime.UtcNow > end) throw new TimeoutException("No name update for " + string.Join(", ", names));
                Thread.Sleep(5);
            }
            Mine();
        }

        /// <summary>
        /// Confirms low-priority commands (claims, FTUE steps) as a client's next purchase carries
        /// them: the selected player buys the 10-crystal bundle.
        /// </summary>
        public void ConfirmCarried()
        {
            Bundle(10).Purchase();
            Confirm();
        }

        public CrystalBundle Bundle(int quantity) => State.CrystalBundles.Single(b => b.Quantity == quantity);

        public TreatfighterPlayerInventory Inventory => State.CurrentPlayerInventory;

        public Fighter Fighter => State.CurrentPlayerFighters.Single();

        /// <summary>The selected player buys crystals, cooks the starter recipe and claims its fighter.</summary>
        public Fighter CookFighter()
        {
            Bundle(100).Purchase();
            Confirm();
            Inventory.Recipes.Single().Cook(null);
            Confirm();
            Mine(10);
            Inventory.Recipes.Single().Claim();
            ConfirmCarried();
            return Fighter;
        }

        /// <summary>Registers g/tftr, the game administrator, and selects it.</summary>
        public void RegisterAdmin()
        {
            State.RegisterGameAdmin("tftr");
            Mine(11);
            Chimaera.SetSelectedName("g/tftr");
        }

        /// <summary>
        /// The selected administrator authors a recipe without moves and grants its fighter to the
        /// player; such a fighter loses every match.
        /// </summary>
        public void GrantMovelessFighter(string player)
        {
            var recipe = new AuthoredRecipe { AnimationId = State.Animations.First().AuthoredId, FighterType = State.FighterTypes.First().AuthoredId };
            Recipe.UpdateAuthoredRecipe(recipe);
            Confirm();
            Fighter.AdminGrantToPlayer(player, recipe.AuthoredId);
            Confirm();
        }

        /// <summary>Pumps the main context until the condition holds on an idle context.</summary>
        public void RunUntil(Func<bool> condition, int timeoutSeconds = 30)
        {
            var end = DateTime.UtcNow.AddSeconds(timeoutSeconds);
            while (true)
            {
                if (!Context.Pump() && condition()) return;
                if (DateTime.UtcNow > end) throw new TimeoutException($"Timed out at {Chimaera.CurrentBlockHeight} of {Node.GetBlockCount()}, transporting {Chimaera.IsTransporting}, threads {Process.GetCurrentProcess().Threads.Count}; last log lines:\n" + string.Join("\n", Log.Lines.Where(l => !l.Contains("Waiting for blocks")).Reverse().Take(40).Reverse()));
                Thread.Sleep(5);
            }
        }

        /// <summary>A name value holding the commands, as the platform writes it.</summary>
        public static string ValueFor(params Command[] commands) =>
            JsonConvert.SerializeObject(new NameUpdateMessage { Game = new CommandMessage { Commands = commands.ToList() } }, Formatting.None, CommandBuilder.SerializerSettings);

        public void Dispose()
        {
            // The node's publisher closes first: stopping the game terminates the process-wide
            // ZMQ context, which waits for every socket to close.
            Node.Stop();
            Chimaera.StopGame();
            NetMQ.NetMQConfig.Cleanup(false);
            // The platform is static and keeps the wallet's name list for ten blocks; the next
            // test talks to a new node.
            typeof(Chimaera).GetField("lastCachedNamesBlock", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, -11);
            Chimaera.ClearBlockCache();
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }

        internal static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }

    /// <summary>A recipe as the authoring tool hands it over: common, without moves or candy.</summary>
    public class AuthoredRecipe : IAuthoredRecipe
    {
        public Guid AuthoredId { get; set; } = Guid.NewGuid();
        public Guid AnimationId { get; set; }
        public List<IAuthoredArmor> Armor { get; } = new List<IAuthoredArmor>();
        public string Name => "Moveless";
        public int Duration => 10;
        public Guid FighterType { get; set; }
        public List<Guid> Moves { get; } = new List<Guid>();
        public Quality Quality => Quality.Common;
        public bool IsAccountBound => false;
        public List<IAuthoredCandyAmount> RequiredCandy { get; } = new List<IAuthoredCandyAmount>();
        public Quality RequiredFighterQuality => Quality.None;
        public string FighterName => "Sparring Dummy";
    }
}
