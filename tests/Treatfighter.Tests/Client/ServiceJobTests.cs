/*
 * Xunit tests that run the client framework's actions, conditions and triggers against the
 * Conductor of a shared ClientHost and check what each service visibly does. The helpers Make,
 * Run, Holds and Listen record every GameObject they create in made. AddService and some tests
 * also record steps in undo that restore state no GameObject holds. Dispose destroys the recorded
 * objects and any children left under the QuestService, runs one frame so the deferred destroys
 * finish, and then runs the undo steps, so the host is back in its earlier state for the next
 * test. Any test that has to wait for frames goes through host.Frames or host.RunUntil.
 */
extern alias EldeViaClient;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using EldeViaClient::EldeVia;
using EldeViaClient::EldeVia.AI;
using EldeViaClient::EldeVia.Areas;
using EldeViaClient::EldeVia.CAT;
using EldeViaClient::EldeVia.CAT.ObjectPooling;
using EldeViaClient::EldeVia.CAT.Values;
using EldeViaClient::EldeVia.Localization;
using EldeViaClient::EldeVia.Name;
using EldeViaClient::EldeVia.Player;
using EldeViaClient::EldeVia.Quests;
using EldeViaClient::EldeVia.Storage;
using EldeViaClient::EldeVia.UI;
using UnityEngine;
using UnityEngine.AI;
using Xunit;

namespace Treatfighter.Tests.Client
{
    /// <summary>
    /// The framework services' jobs, each run from its client class against the Conductor as the
    /// host builds it. Services the host leaves out are added under the Conductor as a scene would
    /// hold them, and taken out again.
    /// </summary>
    [Collection("Client host")]
    public class ServiceJobTests : IDisposable
    {
        /// <summary>
        /// Xunit gives this fixture to every test class in the "Client host" collection, so
        /// anything a test leaves on it carries into later tests.
        /// </summary>
        readonly ClientHost host;
        /// <summary>
        /// Objects that Dispose destroys. Make records only root objects and direct children of the
        /// Conductor, because nested objects are destroyed with their parents.
        /// </summary>
        readonly List<GameObject> made = new List<GameObject>();
        /// <summary>
        /// Restore steps that Dispose runs after the destroys, for state kept outside GameObjects,
        /// such as locale tables and entries in the Conductor's services dictionary.
        /// </summary>
        readonly List<Action> undo = new List<Action>();

        public ServiceJobTests(ClientHost host) { this.host = host; }

        [Fact]
        public void UIWindowOpensInItsMountAndClosesWithItsEvents()
        {
            // The template sits under an inactive parent, so its UIWindow stays dormant. The
            // asserts below find the opened window under a "Panel" mount, which shows that the
            // service opened a separate window.
            var shop = Make("Shop", Make("Templates", active: false)).AddComponent<UIWindow>();
            shop.windowType = EldeViaClient::UIWindowType.Panel;
            // Each firing of this trigger adds one entry, with Key set to the screen's open state
            // and Value set to the targets.
            var fired = Listen<ScreenOpenTrigger>(t => t.screenName = new StringValue("Shop"));
            var ui = (EldeViaClient::UIService)Service<EldeViaClient::IUIService>();

            Run<OpenUIScreenAction>(a => a.window = shop);
            // Opening can take frames, so the test waits until the service reports "Shop" open
            // before it reads the element.
            host.RunUntil(() => ui.IsUIElementOpen("Shop"));
            var window = ui.GetOpenUIElement("Shop").gameObject;
            // The window is mounted under a child named after its window type, Panel, and that
            // child sits directly under the main canvas.
            Assert.True(window.transform.parent.name == "Panel" && window.transform.parent.parent == ui.MainCanvas.transform);
            Assert.True(Holds<IsScreenOpenCondition>(c => c.screenName = new StringValue("Shop")));
            // Exactly one firing so far has state true, and its only target is the opened window.
            Assert.Equal(new[] { window }, fired.Single(f => f.Key).Value);

            // The window is found by name through the name service; the template was never started.
            Run<CloseUIScreenAction>(a => a.window = new CATarget(CATargetType.Named, "Shop"));
            // Unity destroys objects at the end of a frame, and its overloaded == makes the old
            // reference compare equal to null only once that has happened.
            host.RunUntil(() => window == null);
            Assert.True(Holds<IsScreenCloseCondition>(c => c.screenName = new StringValue("Shop")));
            // The same trigger fired twice in order: true on open, then false on close.
            Assert.Equal(new[] { true, false }, fired.Select(f => f.Key));
        }

        [Fact]
        public void LocalizedStringFollowsTheLocaleSet()
        {
            var service = (LocalizationService)Service<ILocalizationService>();
            // The test assumes the collection holds exactly one locale. The French pair then lands
            // at index 1, which is where undo removes it.
            var pairs = service.localesCollection.localizationPair;
            var french = ScriptableObject.CreateInstance<Locale>();
            french.localizationPair = new List<LocalizationPair> { new LocalizationPair { locID = "greeting", locString = "Bonjour" } };
            pairs[0].locale.localizationPair.Add(new LocalizationPair { locID = "greeting", locString = "Hello" });
            pairs.Add(new LocalePair { localeID = "fr", locale = french });
            // Undo takes the additions out in reverse order and initializes again, so later tests
            // see the original tables.
            undo.Add(() =>
            {
                pairs.RemoveAt(1);
                pairs[0].locale.localizationPair.RemoveAt(pairs[0].locale.localizationPair.Count - 1);
                service.Initialize(Conductor.instance);
            });
            // Initialize runs after the edits so the service reads the changed collection.
            service.Initialize(Conductor.instance);

            // Each call runs a new GetLocalizedStringAction and reads the value it wrote to its
            // target. Every run is recorded for Dispose.
            Func<string> greeting = () => Run<GetLocalizedStringAction>(a => a.localizationID = new StringValue("greeting")).target.value;
            // Before SetLocaleAction runs, the string comes from the first locale's table.
            Assert.Equal("Hello", greeting());
            Run<SetLocaleAction>(a => a.localeID = new StringValue("fr"));
            Assert.Equal("fr", service.GetLocale());
            Assert.Equal("Bonjour", greeting());
        }

        [Fact]
        public void NameServiceFindsInactiveObjectsByNameAndTag()
        {
            var guard = Make("Guard");
            var scout = Make("Scout");
            foreach (var npc in new[] { guard, scout })
            {
                npc.tag = "Sentry";
                npc.AddComponent<WaypointPathAgent>();
            }
            // One frame lets the new components run Start while their objects are still active.
            // The objects are deactivated only after that.
            host.Frames(1);
            guard.SetActive(false);
            scout.SetActive(false);

            // A scene search finds no inactive object; the name service registered both on Start.
            Run<SetEnabledAction>(a => { a.target = new CATarget(CATargetType.Named, "Guard"); a.isEnabled = new BoolValue(true); });
            // A Named target activates only the object with that name.
            Assert.True(guard.activeSelf && !scout.activeSelf);
            Run<SetEnabledAction>(a => { a.target = new CATarget(CATargetType.Tagged, "Sentry"); a.isEnabled = new BoolValue(true); });
            Assert.True(guard.activeSelf && scout.activeSelf);
            // Assert.Equal compares sequences in order, so GetByTag has to return guard before
            // scout, the order in which they were made and started.
            Assert.Equal(new[] { guard, scout }, Service<INameService>().GetByTag("Sentry"));
        }

        [Fact]
        public void CharacterQuestListKeepsEveryQuestSavedIntoIt()
        {
            // The player service supplies the account and character whose character-level storage
            // the quest saves go into and the load below reads from.
            AddService<PlayerService>(p =>
            {
                p.account = new Account { username = "ann" };
                p.character = new Character { name = "hero" };
            });
            var templates = Make("QuestTemplates");
            QuestTemplate(templates, "Ferry");
            QuestTemplate(templates, "Bridge");

            // LoadQuestAction is given the parent object, and the quests are loaded from the
            // templates under it.
            Run<LoadQuestAction>(a => a.questPrefab = new GameObjectValue(templates));
            Run<GrantQuestAction>(a => a.questName = new StringValue("Ferry"));
            Run<GrantQuestAction>(a => a.questName = new StringValue("Bridge"));
            WaitForQueuedSaves();

            // Both saves went into the character's list, and the list is read from where they went.
            var loaded = Service<IStorageService>().LoadList<Quest>(StorageUtilities.GenerateGenericStorageKeys(StorageLevel.Character), null, Make("Loaded").transform);
            // The load is not expected to return the quests in any order, so the names are sorted
            // before they are compared.
            Assert.Equal(new[] { "Bridge", "Ferry" }, ((List<Quest>)loaded.result).Select(q => q.name).OrderBy(n => n));
        }

        [Fact]
        public void QuestIsGrantedAdvancedCompletedAndKeptAcrossARestart()
        {
            var templates = Make("QuestTemplates");
            // QuestTemplate sets the initial stage to "Search". A "Search" event finishes that
            // stage's only step, and a "Return" event finishes the last one.
            QuestTemplate(templates, "FindTheCat", "Search", "Return");

            Run<LoadQuestAction>(a => a.questPrefab = new GameObjectValue(templates));
            Run<GrantQuestAction>(a => a.questName = new StringValue("FindTheCat"));
            Assert.True(Holds<IsQuestActiveCondition>(c => c.questName = new StringValue("FindTheCat")));
            // The event is global, so the quest's EventTrigger, whose target is None, picks it up
            // and the quest moves to the Return stage.
            CATEventManager.FireGlobalEvent(null, "Search", null);
            Assert.True(Holds<IsQuestStageActiveCondition>(c => { c.questName = new StringValue("FindTheCat"); c.stageName = new StringValue("Return"); }));
            WaitForQueuedSaves();

            // Restart builds a second QuestService from the templates and the saved data, so the
            // asserts check what was written to storage.
            var restarted = Restart(templates).GetQuest("FindTheCat");
            Assert.True(restarted.Status == QuestStatus.Active && restarted.CurrentStage.name == "Return" && restarted.CurrentStage.Steps[0].Status == QuestStatus.Active);
            // The restored copy is destroyed, and one frame lets the destroy finish, so that copy
            // cannot also answer the Return event fired next.
            UnityEngine.Object.Destroy(restarted.transform.parent.gameObject);
            host.Frames(1);

            CATEventManager.FireGlobalEvent(null, "Return", null);
            Assert.True(Holds<IsQuestCompletedCondition>(c => c.questName = new StringValue("FindTheCat")));
            WaitForQueuedSaves();
            // After the completion is saved, a fresh service lists the quest among its completed
            // quests.
            Assert.Equal(new[] { "FindTheCat" }, Restart(templates).CompletedQuests.Select(q => q.name));
        }

        [Fact]
        public void CharacterIsCreatedSelectedAndDeletedUnderItsAccount()
        {
            // The account is set but no character is, so there is nothing selected until
            // SelectCharacterAction runs.
            var players = AddService<PlayerService>(p => p.account = new Account { username = "ann" });
            var selections = Listen<SelectCharacterTrigger>(t => t.checkOnStart = true);

            var created = Run<CreateCharacterAction>(a => a.characterName = new StringValue("hero"));
            // Character creation runs over several frames, and the created character is read from
            // saveTo only after the action stops.
            host.RunUntil(() => !created.IsRunning);
            var hero = created.saveTo.value;
            Assert.Equal("hero", ((Character)Character.Load("hero").result).name);

            Run<SelectCharacterAction>(a => a.character = new CharacterValue(hero));
            // Selecting the character fires the SelectCharacterTrigger exactly once and makes the
            // SelectedCharacterCondition hold.
            Assert.True(players.GetCharacter() == hero && selections.Count == 1 && Holds<SelectedCharacterCondition>(c => { }));

            var sidekick = Run<CreateCharacterAction>(a => a.characterName = new StringValue("sidekick"));
            host.RunUntil(() => !sidekick.IsRunning);
            Assert.Equal(new[] { "hero", "sidekick" }, Characters());

            var deleted = Run<DeleteCharacterAction>(a => a.character = new CharacterValue(hero));
            host.RunUntil(() => !deleted.IsRunning);
            // Deleting the selected character also clears the selection, and loading it afterwards
            // gives null.
            Assert.True(players.GetCharacter() == null && Character.Load("hero").result == null);
            Assert.Equal(new[] { "sidekick" }, Characters());
        }

        /// <summary>The account's characters, as GetCharactersAction reads them from storage.</summary>
        IEnumerable<string> Characters()
        {
            // The list value points at a global value named "characters". The action writes that
            // value, and it is read back below with an empty context.
            var list = new CharacterListValue { referenceTarget = new CATarget(CATargetType.Global), referenceName = "characters" };
            var listed = Run<GetCharactersAction>(a => a.target = list);
            host.RunUntil(() => !listed.IsRunning);
            // Storage order is not asserted, so the names are sorted.
            return list.GetValue(new CATContext()).Select(c => c.name).OrderBy(n => n);
        }

        [Fact]
        public void EnteringAnAreaFiresItsLeaveAndEnterTriggers()
        {
            // Both areas share the realm "world" and differ only by area ID.
            Func<string, Area> area = id =>
            {
                var a = ScriptableObject.CreateInstance<Area>();
                a.realmID = "world";
                a.areaID = id;
                return a;
            };
            var areas = AddService<AreaService>(s => s.localAreas = new List<Area> { area("town"), area("forest") });
            // With checkOnStart off, these triggers fire only on area changes and not when they
            // start listening.
            var left = Listen<LeaveAreaTrigger>(t => { t.areaID = new StringValue("town"); t.checkOnStart = false; });
            var entered = Listen<EnterAreaTrigger>(t => { t.areaID = new StringValue("forest"); t.checkOnStart = false; });

            Run<EnterAreaAction>(a => { a.realmID = new StringValue("world"); a.areaID = new StringValue("town"); });
            // Going from no area into town fires neither trigger. One watches only for leaving
            // town, and the other watches only for entering forest.
            Assert.True(Holds<InAreaCondition>(c => c.areaID = new StringValue("town")) && left.Count + entered.Count == 0);
            Run<EnterAreaAction>(a => { a.realmID = new StringValue("world"); a.areaID = new StringValue("forest"); });
            // Going from town to forest fires each trigger once, both with state true.
            Assert.True(areas.GetAreaID() == "forest" && left.Single().Key && entered.Single().Key);
        }

        [Fact]
        public void AgentWalksTheWaypointPathInTravelOrder()
        {
            AddService<PathingService>();
            // The waypoints form an L at (0,0,0), (10,0,0) and (10,0,10), linked in a chain in
            // both directions.
            var points = new[] { new Vector3(0, 0, 0), new Vector3(10, 0, 0), new Vector3(10, 0, 10) }
                .Select((p, i) => { var w = Make("Waypoint" + i).AddComponent<Waypoint>(); w.transform.position = p; return w; }).ToArray();
            points[0].neighbors = new List<Waypoint> { points[1] };
            points[1].neighbors = new List<Waypoint> { points[0], points[2] };
            points[2].neighbors = new List<Waypoint> { points[1] };
            // One frame lets the waypoints run Start before any path is asked for.
            host.Frames(1);

            var route = Run<CalculateWaypointPathAction>(a =>
            {
                // The action's own object gets a ValueHolder, so the Owner reference "route" has
                // somewhere to store the path.
                a.gameObject.AddComponent<ValueHolder>();
                a.start = At(1, 0, 0);
                a.end = At(10, 0, 9);
                a.storeIn = new ValueReference(CATargetType.Owner) { referenceName = "route" };
            });
            // Worked example from (1,0,0) to (10,0,9): the route begins at the start point itself,
            // skips waypoint 0, goes to waypoint 1 and ends on waypoint 2 rather than at the
            // requested end.
            Assert.Equal(new[] { new Vector3(1, 0, 0), points[1].transform.position, points[2].transform.position },
                (List<Vector3>)route.GetComponent<ValueHolder>()["route"].GetGenericValue(new CATContext(route.gameObject)));

            var walk = Run<WaypointPathToAction>(a =>
            {
                // The high walk speed lets the agent cover the path within a few frames.
                a.gameObject.AddComponent<WaypointPathAgent>().walkSpeed = 100;
                a.start = At(1, 0, 0);
                a.end = At(10, 0, 9);
            });
            host.RunUntil(() => !walk.IsRunning);
            // The agent stops on the last waypoint, (10,0,10), and not on the requested end,
            // (10,0,9).
            Assert.Equal(points[2].transform.position, walk.transform.position);

            // Each agent sent at once walks the whole path.
            var reached = new[] { new List<Vector3>(), new List<Vector3>() };
            for (int i = 0; i < reached.Length; i++)
            {
                var scout = Make("Scout");
                scout.tag = "Pair";
                var agent = scout.AddComponent<WaypointPathAgent>();
                agent.walkSpeed = 100;
                var seen = reached[i];
                // Each scout records, in order, the positions that its NewWaypointTarget events
                // carry.
                agent.Subscribe("NewWaypointTarget", e => seen.Add((Vector3)e.data));
            }
            // One frame lets the scouts' agents start before the tagged action looks for them.
            host.Frames(1);
            Run<SetWaypointDestinationAction>(a => { a.target = new CATarget(CATargetType.Tagged, "Pair"); a.start = At(1, 0, 0); a.end = At(10, 0, 9); });
            // One second of game time is long enough for both agents to walk the whole route at
            // this speed.
            var end = Time.time + 1;
            host.RunUntil(() => Time.time >= end);
            // Each scout's list of targets has to match the route computed above exactly, order
            // included.
            Assert.All(reached, r => Assert.Equal(route.GetComponent<ValueHolder>()["route"].GetGenericValue(new CATContext(route.gameObject)), r));
        }

        [Fact]
        public void ObjectPoolMadeByActionsHandsOutAndTakesBackItsObjects()
        {
            AddService<ObjectPoolService>();
            // The coin template sits under an inactive parent, so the template itself never runs.
            var coin = Make("Coin", Make("Templates", active: false));
            var name = new StringValue("Coins");
            Func<int, bool> holding = n => Holds<ObjectPoolSizeCondition>(c => { c.poolName = name; c.compareTo = new IntegerValue(n); });

            // The pool starts with a minimum of 2 objects and may hold up to 3.
            Run<CreateObjectPoolAction>(a => { a.poolName = name; a.prefab = new GameObjectValue(coin); a.minimumPoolSize = new IntegerValue(2); a.maximumPoolSize = new IntegerValue(3); });
            // Three frames give the pool time to fill to its minimum before the size is checked.
            host.Frames(3);
            Assert.True(Holds<HasObjectPoolCondition>(c => c.poolName = name) && holding(2));

            // The coin is parented to the action's own object, and revertOnStop returns it to the
            // pool when the action stops.
            var take = Run<AcquireObjectFromPoolAction>(a => { a.poolName = name; a.parent = new CATarget(CATargetType.Owner); a.revertOnStop = true; });
            var item = take.transform.GetChild(0).gameObject;
            // The pooled copy is active and has the template's name, without Unity's "(Clone)"
            // suffix, and the pool now holds 1.
            Assert.True(item.activeSelf && item.name == "Coin" && holding(1));
            take.Stop();
            // Stopping the action deactivates the coin, moves it away from the action and brings
            // the count back to 2.
            Assert.True(!item.activeSelf && item.transform.parent != take.transform && holding(2));

            Run<DestroyObjectPoolAction>(a => a.poolName = name);
            Assert.False(Holds<HasObjectPoolCondition>(c => c.poolName = name));
            // Destroying the pool also destroys the coin that was returned to it.
            Assert.True(item == null);
        }

        [Fact]
        public void EngineOnlyActionsReachTheirEngineComponents()
        {
            // In each setUp the engine component goes onto the action's own object before the
            // action runs, so the action acts on that object.
            var animated = Run<SetIntegerAnimationParamAction>(a =>
            {
                a.gameObject.AddComponent<Animator>().parameters = new[] { new AnimatorControllerParameter { name = "Speed", type = AnimatorControllerParameterType.Int } };
                a.parameterName = new StringValue("Speed");
                a.value = new IntegerValue(7);
            });
            var sparks = Run<PlayParticleSystemAction>(a => a.gameObject.AddComponent<ParticleSystem>());
            var walker = Run<SetNavigationDestinationAction>(a => { a.gameObject.AddComponent<NavMeshAgent>(); a.destination = At(3, 0, 4); });
            var thrown = Run<SetVelocityAction>(a => { a.gameObject.AddComponent<Rigidbody>(); a.newVelocity = new Vector3Value(new Vector3(1, 2, 3)); });

            Assert.Equal(7, animated.GetComponent<Animator>().GetInteger("Speed"));
            Assert.True(sparks.GetComponent<ParticleSystem>().isPlaying);
            Assert.Equal(new Vector3(3, 0, 4), walker.GetComponent<NavMeshAgent>().destination);
            Assert.Equal(new Vector3(1, 2, 3), thrown.GetComponent<Rigidbody>().velocity);
        }

        /// <summary>
        /// The order matters: QuestService children are collected first, then everything is
        /// destroyed, then a frame lets the destroys finish, and only after that do the undo steps
        /// run.
        /// </summary>
        public void Dispose()
        {
            // The host's QuestService holds no quests of its own: its children are the tests' clones.
            var quests = (Component)Service<IQuestService>();
            for (int i = 0; i < quests.transform.childCount; i++) made.Add(quests.transform.GetChild(i).gameObject);
            foreach (var go in made) UnityEngine.Object.Destroy(go);
            host.Frames(1);
            foreach (var step in undo) step();
        }

        /// <summary>
        /// The active state is set before the object is parented, so an inactive object never runs
        /// under an active parent.
        /// </summary>
        GameObject Make(string name, GameObject parent = null, bool active = true)
        {
            var go = new GameObject(name);
            go.SetActive(active);
            if (parent != null) go.transform.SetParent(parent.transform);
            // Children of any other object are not recorded, because they are destroyed with that
            // parent.
            if (parent == null || parent == host.Conductor) made.Add(go);
            return go;
        }

        /// <summary>
        /// host.Run creates and sets up the action, and the action's GameObject is recorded for
        /// Dispose.
        /// </summary>
        T Run<T>(Action<T> setUp) where T : CATAction
        {
            var action = host.Run(setUp);
            made.Add(action.gameObject);
            return action;
        }

        /// <summary>
        /// Each call makes a new condition object and checks it once, with a context on that object
        /// and an empty target list. The result object is cast to bool.
        /// </summary>
        bool Holds<T>(Action<T> setUp) where T : CATCondition
        {
            var condition = Make(typeof(T).Name).AddComponent<T>();
            setUp(condition);
            return (bool)condition.Check(new CATContext(condition.gameObject), new List<GameObject>()).result;
        }

        /// <summary>Starts a client trigger listening; the list gets each firing's state and targets.</summary>
        List<KeyValuePair<bool, List<GameObject>>> Listen<T>(Action<T> setUp) where T : CATrigger
        {
            var fired = new List<KeyValuePair<bool, List<GameObject>>>();
            var trigger = Make(typeof(T).Name).AddComponent<T>();
            setUp(trigger);
            trigger.StartListening(new CATContext(trigger.gameObject), (t, state, targets) => fired.Add(new KeyValuePair<bool, List<GameObject>>(state, targets)));
            return fired;
        }

        /// <summary>
        /// The lookup always goes through the Conductor.instance singleton and not through host.
        /// </summary>
        static T Service<T>() where T : IService => Conductor.instance.GetLocalServiceByInterface<T>();

        /// <summary>A service the host leaves out, under the Conductor and registered as its Awake does.</summary>
        T AddService<T>(Action<T> setUp = null) where T : Component
        {
            // The object takes the type's name from Make, so RegisterService stores it under that
            // name. For example, AddService<PlayerService> registers under "PlayerService", and
            // undo removes the key "PlayerService".
            var service = Make(typeof(T).Name, host.Conductor).AddComponent<T>();
            setUp?.Invoke(service);
            Conductor.instance.RegisterService(service.name, (IService)service);
            // The Conductor's private services dictionary is read by reflection, because the undo
            // step needs to remove the entry again.
            var services = (Dictionary<string, IService>)typeof(Conductor).GetField("services", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Conductor.instance);
            undo.Add(() => services.Remove(typeof(T).Name));
            return service;
        }

        /// <summary>A quest template as a prefab holds it: one stage per name, each with one step done by the global event of its name.</summary>
        static void QuestTemplate(GameObject templates, string name, params string[] stages)
        {
            var quest = new GameObject(name);
            quest.transform.SetParent(templates.transform);
            // With no stage names, FirstOrDefault gives null, so a quest such as "Ferry" has no
            // initial stage.
            quest.AddComponent<Quest>().InitialStage.value = stages.FirstOrDefault();
            foreach (var stageName in stages)
            {
                var stage = new GameObject(stageName);
                stage.transform.SetParent(quest.transform);
                stage.AddComponent<Stage>();
                var step = new GameObject(stageName + "Step");
                step.transform.SetParent(stage.transform);
                // Each stage gets the structure stage/step/Done, with an EventTrigger on Done.
                // "Search", for example, becomes Search/SearchStep/Done, and that trigger waits
                // for the "Search" event.
                step.AddComponent<Step>();
                var done = new GameObject("Done");
                done.transform.SetParent(step.transform);
                var trigger = done.AddComponent<EventTrigger>();
                trigger.target = new CATarget(CATargetType.None);
                trigger.eventName = new StringValue(stageName);
            }
        }

        /// <summary>
        /// A QuestService started again as the Conductor starts one: the quests a LoadQuestAction
        /// under the Conductor would load first, then the Initialize call of RegisterService, whose
        /// load runs at once on a started Conductor and restores the saved quests into them.
        /// </summary>
        QuestService Restart(GameObject templates)
        {
            // The fresh service sits under the Conductor, so Make records it and Dispose destroys
            // it.
            var fresh = Make("QuestService", host.Conductor).AddComponent<QuestService>();
            fresh.LoadQuests(templates);
            fresh.Initialize(Conductor.instance);
            Assert.True(fresh.HasLoaded);
            return fresh;
        }

        /// <summary>Runs frames for a game second, so the saves quests queue for half a second are written.</summary>
        void WaitForQueuedSaves()
        {
            // The wait is measured in game time, with Time.time, and does not count frames.
            var end = Time.time + 1;
            host.RunUntil(() => Time.time >= end);
        }

        /// <summary>
        /// The position comes only from its offset, with a target type of None, so the offset gives
        /// the point directly.
        /// </summary>
        static CATargetPosition At(float x, float y, float z)
            => new CATargetPosition { type = CATargetType.None, useOffset = true, offset = new Vector3Value(new Vector3(x, y, z)) };
    }
}
