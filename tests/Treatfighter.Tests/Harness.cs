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
        /// Sends the queued commands in name updates, as the name update timer does, and mines
        /// them. Commands of negative priority only go along with others.
        /// </summary>
        public void Confirm()
        {
            var names = CommandBuilder.QueuedCommands.Where(c => c.Priority >= 0).Select(c => c.Name).Distinct().ToList();
            var sent = typeof(CommandBuilder).GetField("ProcessedQueuedCommands", BindingFlags.NonPublic | BindingFlags.Static);
            Chimaera.IssueNameUpdate();
            RunUntil(() => names.All(n => Node.NamePending().Any(u => (string)u["name"] == n)) && ((List<QueuedCommand>)sent.GetValue(null)).Count == 0);
            Mine();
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
            Chimaera.StopGame();
            Node.Stop();
            NetMQ.NetMQConfig.Cleanup(false);
            // The platform is static and keeps the wallet's name list for ten blocks; the next
            // test talks to a new node.
            typeof(Chimaera).GetField("lastCachedNamesBlock", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, -11);
            Chimaera.ClearBlockCache();
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }

        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
