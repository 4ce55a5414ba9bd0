// The start: does Unity's part for the client's scripts and no more. It builds in code what the
// scene would hold, installs a SynchronizationContext on the main thread, runs the frames of the
// UnityEngine stand-in and stops on Ctrl-C.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Resources;
using System.Threading;
using ChimaeraPlatform;
using ChimaeraPlatform.Interfaces;
using ChimaeraPlatform.Storage;
using EldeVia;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using EldeVia.Localization;
using EldeVia.Name;
using EldeVia.Quests;
using EldeVia.Storage;
using Newtonsoft.Json.Linq;
using TreatFighter.Authoring;
using Treatfighter;
using UnityEngine;

namespace TreatFighterHost
{
    /// <summary>
    /// The main thread's context: the platform posts its callbacks here and each frame runs them.
    /// </summary>
    class MainThreadContext : SynchronizationContext
    {
        /// <summary>
        /// Post can be called from any thread while Pump runs on the main thread, so the queue has
        /// to be thread-safe.
        /// </summary>
        readonly ConcurrentQueue<KeyValuePair<SendOrPostCallback, object>> queue = new ConcurrentQueue<KeyValuePair<SendOrPostCallback, object>>();

        /// <summary>
        /// Never runs the callback inline. Even a post from the main thread waits for the next
        /// Pump.
        /// </summary>
        public override void Post(SendOrPostCallback d, object state) => queue.Enqueue(new KeyValuePair<SendOrPostCallback, object>(d, state));

        /// <summary>
        /// Drains until the queue is empty, so a callback posted by a running callback also runs in
        /// the same pass.
        /// </summary>
        public void Pump()
        {
            // As Unity does, a callback's exception is logged and the next callback runs.
            while (queue.TryDequeue(out var call))
                try { call.Key(call.Value); } catch (Exception e) { Debug.LogException(e); }
        }
    }

    public static class Program
    {
        const string Usage = @"usage: mono TreatFighterHost.exe --data DIR --player NAME [--node http://127.0.0.1:18443]
           [--notifier tcp://127.0.0.1:28332] [--user USER --password PASSWORD | --cookie DIR] [--starting-height 1]
  --data      folder of the game's database and the client's files (made if missing)
  --player    the name the first-launch prompt is answered with (registered when it doesn't exist)
  --node      the wallet node's JSON-RPC address; --notifier its ZMQ publisher
  --user/--password the node's RPC credentials, or --cookie the folder of its .cookie file";

        public static int Main(string[] args)
        {
            // These defaults are overwritten by any matching argument.
            var options = new Dictionary<string, string>
            {
                ["node"] = "http://127.0.0.1:18443", ["notifier"] = "tcp://127.0.0.1:28332", ["starting-height"] = "1",
            };
            // Reads arguments in pairs, so "--data DIR" sets options["data"] to "DIR". TrimStart
            // strips every leading dash, and a repeated option keeps its last value. With an odd
            // count, the last argument is left unread and rejected below.
            for (var i = 0; i + 1 < args.Length; i += 2) options[args[i].TrimStart('-')] = args[i + 1];
            // A usage error returns exit code 2 before anything is built.
            if (args.Length % 2 != 0 || !options.ContainsKey("data") || !options.ContainsKey("player"))
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }

            var context = new MainThreadContext();
            // Installed before Build, so anything that reads the current context during setup gets
            // this one.
            SynchronizationContext.SetSynchronizationContext(context);
            var stop = false;
            // Cancelling the event keeps the process alive: the frame loop ends at its next check,
            // and Quit still runs.
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop = true; };

            // After Build, each turn runs one EngineLoop.Step and then the posted callbacks. The
            // loop ends on Ctrl-C or when Step returns false.
            Build(options);
            while (!stop && EngineLoop.Step()) context.Pump();
            EngineLoop.Quit();
            return 0;
        }

        /// <summary>
        /// The scene: a Conductor with its ValueHolder and, as its children, the services the
        /// client looks up. Events the host answers or prints are subscribed first.
        /// </summary>
        public static GameObject Build(Dictionary<string, string> options)
        {
            // Made absolute before it serves as both the database folder and the base of
            // persistentDataPath.
            var data = Path.GetFullPath(options["data"]);
            Directory.CreateDirectory(data);
            Application.productName = "TreatFighter";
            Application.persistentDataPath = Path.Combine(data, "client");

            // Subscribed before the conductor is activated, so events raised while the services
            // start are already seen.
            CATEventManager.SubscribeGlobal("GameReady", e => Console.WriteLine("[host] GameReady"));
            CATEventManager.SubscribeGlobal("OnBlock", e => Console.WriteLine($"[host] OnBlock {(e.data as BitcoinWrapper.Data.Block)?.Height}"));
            CATEventManager.SubscribeGlobal("OnFirstLaunch", e =>
            {
                Console.WriteLine($"[host] OnFirstLaunch: answering with {options["player"]}");
                var prompt = new GameObject("FirstLaunchPrompt");
                // Registers the name only when it is missing, so an existing name is just
                // selected.
                if (!Chimaera.GetNameExists(options["player"]))
                    prompt.AddComponent<RegisterNameAction>().newName = new StringValue(options["player"]);
                prompt.AddComponent<FirstLaunchResolvedAction>().selectedName = new StringValue(options["player"]);
                // Runs the actions in the order they were added, so registration comes before the
                // first launch is resolved with the same name.
                foreach (var action in prompt.GetComponents<CATAction>()) action.Run(new CATContext(prompt));
            }, true);

            var conductor = new GameObject("Conductor");
            // Kept inactive while its components and service children are added, and activated
            // only at the end of Build. This way no component starts before every service and its
            // settings exist.
            conductor.SetActive(false);
            conductor.AddComponent<ValueHolder>();
            conductor.AddComponent<Conductor>();

            var game = Service<TreatfighterGameService>(conductor);
            // Both the main and test network starting heights take the --starting-height value,
            // which defaults to 1.
            game.clientConfiguration = new ChimaeraClientConfiguration
            {
                startingHeight = int.Parse(options["starting-height"], CultureInfo.InvariantCulture),
                testNetStartingHeight = int.Parse(options["starting-height"], CultureInfo.InvariantCulture),
                version = "1",
                nameUpdateInterval = 5,
                retainedHistoryLength = 100,
                applicationPlatform = ApplicationPlatform.Linux,
            };
            game.gameConfiguration = ScriptableObject.CreateInstance<ChimaeraGameConfiguration>();
            game.gameConfiguration.gameIdentifier = "tftr";
            game.storageServiceSettings = new StorageServiceSettings { folder = data };
            // With no --cookie, forceUserCredentials is true, so the connector uses --user and
            // --password (null when not given) even if a cookie file exists. With --cookie, the
            // cookie is used when it can be read, and the credentials are the fallback.
            game.walletSettings = new WalletSettings
            {
                host = options["node"],
                username = options.TryGetValue("user", out var user) ? user : null,
                password = options.TryGetValue("password", out var password) ? password : null,
                forceUserCredentials = !options.ContainsKey("cookie"),
                walletNotifierAddress = options["notifier"],
                retryInterval = 1,
            };
            // WalletCookie.Read looks for the ".cookie" file in this folder on every connector
            // call.
            if (options.TryGetValue("cookie", out var cookie)) ChimaeraPlatform.Utilities.WalletCookie.FolderPath = cookie;
            // The inspector lists hold only names taken from embedded resources, so each
            // AuthoredCandyType's sprite stays null.
            game.CandyTypes = ContentNames("Candy").Select(n => new AuthoredCandyType { Name = n }).ToList();
            game.FighterTypes = ContentNames("FighterType").Select(n => new AuthoredFighterType { Name = n }).ToList();

            Service<NameService>(conductor);
            Service<LocalStorageService>(conductor);
            Service<UIService>(conductor).MainCanvas = MainCanvas();
            // One English locale with no pairs, so the localization service has "en" to select but
            // no strings to look up.
            var english = ScriptableObject.CreateInstance<Locale>();
            english.localizationPair = new List<LocalizationPair>();
            var locales = ScriptableObject.CreateInstance<LocaleCollection>();
            locales.localizationPair = new List<LocalePair> { new LocalePair { localeID = "en", locale = english } };
            Service<LocalizationService>(conductor).localesCollection = locales;
            Service<QuestService>(conductor);

            // A camera tagged MainCamera, for code that looks up the main camera.
            new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
            conductor.SetActive(true);
            return conductor;
        }

        /// <summary>
        /// Each service gets its own child object named after its type, placed under the conductor
        /// where the client looks services up.
        /// </summary>
        static T Service<T>(GameObject conductor) where T : Component
        {
            var service = new GameObject(typeof(T).Name);
            service.transform.SetParent(conductor.transform);
            return service.AddComponent<T>();
        }

        /// <summary>The canvas template UIService instantiates, with a mount for each window type.</summary>
        static Canvas MainCanvas()
        {
            // The template parent is inactive, so the canvas and its mounts stay inactive until
            // UIService instantiates a copy.
            var templates = new GameObject("Templates");
            templates.SetActive(false);
            var canvas = new GameObject("MainCanvas");
            canvas.transform.SetParent(templates.transform);
            // One empty child per window type. Their names are the mount names a window type is
            // placed under.
            foreach (var mount in new[] { "HUD", "Dialog", "Panel", "Popup" }) new GameObject(mount).transform.SetParent(canvas.transform);
            return canvas.AddComponent<Canvas>();
        }

        /// <summary>The names of the game's authored content of a category, which the inspector lists hold.</summary>
        static IEnumerable<string> ContentNames(string category) =>
            new ResourceManager("TreatFighterCalculator.Resources." + category, typeof(TreatfighterGame).Assembly)
                .GetResourceSet(CultureInfo.InvariantCulture, true, true).Cast<DictionaryEntry>()
                .Select(entry => (string)JObject.Parse((string)entry.Value)["n"]).OrderBy(n => n);
    }
}
