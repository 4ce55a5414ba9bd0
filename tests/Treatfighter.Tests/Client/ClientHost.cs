extern alias EldeViaClient;
extern alias Host;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using ChimaeraPlatform;
using ChimaeraPlatform.Models;
using EldeViaClient::EldeVia.CAT;
using Treatfighter.Models;
using UnityEngine;
using Xunit;

namespace Treatfighter.Tests.Client
{
    [CollectionDefinition("Client host")]
    public class ClientHostCollection : ICollectionFixture<ClientHost> { }

    /// <summary>
    /// The host's setup, built by the host's own code, against the node stand-in: started once for
    /// the tests of the "Client host" collection, with the first launch answered and the player
    /// registered and initialized.
    /// </summary>
    public sealed class ClientHost : IDisposable
    {
        public readonly ChimaeraNode.Node Node;
        public readonly PumpedContext Context = new PumpedContext();
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "tftr-host-" + Guid.NewGuid().ToString("N"));
        public readonly GameObject Conductor;
        /// <summary>The global events the client fired, by name, with their data.</summary>
        public readonly List<KeyValuePair<string, object>> Events = new List<KeyValuePair<string, object>>();

        public ClientHost()
        {
            SynchronizationContext.SetSynchronizationContext(Context);
            int port = Platform.FreePort(), zmqPort = Platform.FreePort();
            Node = new ChimaeraNode.Node(port, $"tcp://127.0.0.1:{zmqPort}", Path.Combine(Folder, "node"), "user", "password");
            Node.Start();
            Node.Mine(2);
            foreach (var name in new[] { "GameReady", "OnFirstLaunch", "OnBlock" })
                CATEventManager.SubscribeGlobal(name, e => Events.Add(new KeyValuePair<string, object>(e.name, e.data)));
            // The first launch is first answered with an empty name, before the host's answer: the
            // client refuses it and asks again.
            CATEventManager.SubscribeGlobal("OnFirstLaunch", e =>
            {
                var empty = new GameObject("EmptyAnswer").AddComponent<EldeViaClient::FirstLaunchResolvedAction>();
                empty.selectedName = new EldeViaClient::EldeVia.CAT.Values.StringValue("");
                empty.Run(new CATContext(empty.gameObject));
            }, true);

            Conductor = Host::TreatFighterHost.Program.Build(new Dictionary<string, string>
            {
                ["data"] = Path.Combine(Folder, "data"), ["player"] = "alice", ["starting-height"] = "1",
                ["node"] = $"http://127.0.0.1:{port}", ["notifier"] = $"tcp://127.0.0.1:{zmqPort}", ["user"] = "user", ["password"] = "password",
            });
            // The name update timer sends the queued commands every second instead of every five.
            Service.ClientConfiguration.nameUpdateInterval = 1;
            RunUntil(() => Events.Any(e => e.Key == "GameReady") && Node.NamePending().Count > 0);
            // A ZMQ publisher drops what it sends before a subscription reaches it; ten more blocks
            // let the platform's cached name list pick the new name up.
            for (var i = 0; i < 12 || State.CurrentPlayerInventory?.IsInitialized != true; i++) Mine();
        }

        public static EldeViaClient::ITreatfighterGameService Service => EldeViaClient::TreatfighterGameService.Instance;

        public TreatfighterGameState State => Service.State;

        /// <summary>Runs frames, as the host does, until the condition holds.</summary>
        public void RunUntil(Func<bool> condition, int timeoutSeconds = 30)
        {
            var end = DateTime.UtcNow.AddSeconds(timeoutSeconds);
            while (true)
            {
                EngineLoop.Step();
                Context.Pump();
                if (condition()) return;
                if (DateTime.UtcNow > end) throw new TimeoutException($"Timed out at {Chimaera.CurrentBlockHeight} of {Node.GetBlockCount()}");
            }
        }

        public void Frames(int count) => RunUntil(() => --count <= 0);

        /// <summary>Mines one block and runs frames until the client has handled it.</summary>
        public void Mine()
        {
            var before = Events.Count(e => e.Key == "OnBlock");
            Node.Mine(1);
            try { RunUntil(() => !Chimaera.IsTransporting && Chimaera.CurrentBlockHeight == Node.GetBlockCount() && Events.Count(e => e.Key == "OnBlock") > before, 5); }
            catch (TimeoutException) { Mine(); }
        }

        /// <summary>Waits until the name update timer has sent the queued commands, then mines them.</summary>
        public void Confirm()
        {
            var names = CommandBuilder.QueuedCommands.Where(c => c.Priority >= 0).Select(c => c.Name).Distinct().ToList();
            RunUntil(() => names.All(n => Node.NamePending().Any(u => (string)u["name"] == n)));
            Frames(2);
            Mine();
        }

        /// <summary>Runs a client action as a scene would, on a GameObject of its own.</summary>
        public T Run<T>(Action<T> setUp) where T : CATAction
        {
            var action = new GameObject(typeof(T).Name).AddComponent<T>();
            setUp(action);
            action.Run(new CATContext(action.gameObject));
            Frames(1);
            return action;
        }

        public void Dispose()
        {
            Chimaera.StopGame();
            foreach (var root in new[] { Conductor, GameObject.Find("Templates"), GameObject.Find("Main Camera") }) UnityEngine.Object.Destroy(root);
            EngineLoop.Step();
            Node.Stop();
            NetMQ.NetMQConfig.Cleanup(false);
            typeof(Chimaera).GetField("lastCachedNamesBlock", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, -11);
            Application.persistentDataPath = null;
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }
}
