/*
 * Exercises the client's action, value, trigger and component types one small scene at a time.
 * Each test builds its objects through ClientScene, then runs an action, condition, trigger or
 * value directly. It steps frames only where timing matters, and asserts on the global "log" that
 * Append actions write or on the component's own state. Every test wraps its scene in a using
 * block, so Dispose destroys the roots and the global value holder and deletes the temporary data
 * folder. This keeps globals such as "log" or "title" from carrying over into the next test.
 */
extern alias EldeViaClient;

using System.Collections.Generic;
using System.Linq;
using EldeViaClient::EldeVia;
using EldeViaClient::EldeVia.CAT;
using EldeViaClient::EldeVia.CAT.ObjectPooling;
using EldeViaClient::EldeVia.CAT.Values;
using EldeViaClient::EldeVia.Storage;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Treatfighter.Tests.Client
{
    public class ClientTests
    {
        [Fact]
        public void ActionListRunsItsActionsInOrder()
        {
            using (var scene = new ClientScene())
            {
                // The list gets three children in order: "a", then a 0.05 second delay holding
                // "b", then "c". The log shows whether "c" waits for the delayed "b".
                var list = scene.Add<ActionList>("List");
                scene.Append(list, "a");
                var delay = scene.Add<DelayedAction>("Delay", list);
                delay.duration = new FloatValue(0.05f);
                scene.Append(delay, "b");
                scene.Append(list, "c");

                list.Run(new CATContext(list.gameObject));
                // Right after Run only "a" is logged, so the delay must leave the list running
                // rather than finishing inside Run.
                Assert.Equal("a", scene.Log);
                // Until steps the engine for at most five seconds and fails the test if the list
                // is still running. "abc" then shows that "c" ran only after the delayed "b".
                scene.Until(() => !list.IsRunning);
                Assert.Equal("abc", scene.Log);
            }
        }

        [Fact]
        public void ConditionalActionTakesItsElseBranch()
        {
            using (var scene = new ClientScene())
            {
                var conditional = scene.Add<ConditionalAction>("If");
                // The condition reads a constant false. The first Append ("then") must be skipped
                // and the second ("else") run; a log of exactly "else" also shows that the
                // branches did not both run.
                scene.Add<BoolValueCondition>("Check", conditional).targetValue = new BoolValue(false);
                scene.Append(conditional, "then");
                scene.Append(conditional, "else");

                conditional.Run(new CATContext(conditional.gameObject));
                Assert.Equal("else", scene.Log);
            }
        }

        [Fact]
        public void TriggeredActionRunsWhenItsEventFires()
        {
            using (var scene = new ClientScene())
            {
                var triggered = scene.Add<TriggeredAction>("OnPing");
                var trigger = scene.Add<EventTrigger>("Ping", triggered);
                // Target None with the event name "Ping" is what FireGlobalEvent below must match.
                trigger.target = new CATarget(CATargetType.None);
                trigger.eventName = new StringValue("Ping");
                scene.Append(triggered, "ran");

                triggered.Run(new CATContext(triggered.gameObject));
                // Running the triggered action only arms it, so the log is still empty.
                Assert.Equal("", scene.Log);
                // The child runs inside FireGlobalEvent itself, since the log is checked with no
                // frame stepped in between.
                CATEventManager.FireGlobalEvent(triggered.gameObject, "Ping", null);
                Assert.Equal("ran", scene.Log);
            }
        }

        [Fact]
        public void LocalGlobalAndHolderValuesKeepTheirOwnSlots()
        {
            using (var scene = new ClientScene())
            {
                var owner = scene.Add<ValueHolder>("Owner");
                var context = new CATContext(owner.gameObject);
                // All three values share the reference name "n" and differ only in target type.
                // Writing 1, 2 and 3 and reading back 1, 2, 3 shows that no write overwrote
                // another slot.
                var local = new IntegerValue(CATargetType.Local) { referenceName = "n" };
                var global = new IntegerValue(CATargetType.Global) { referenceName = "n" };
                var held = new IntegerValue(CATargetType.Owner) { referenceName = "n" };
                local.SetValue(context, 1);
                global.SetValue(context, 2);
                held.SetValue(context, 3);

                Assert.Equal(new[] { 1, 2, 3 }, new[] { local.GetValue(context), global.GetValue(context), held.GetValue(context) });
                // The Owner-typed value stored its slot in the ValueHolder on the context's owner
                // object.
                Assert.True(owner.ContainsKey("n"));
            }
        }

        [Fact]
        public void ValueHolderIsSavedAndLoadedByLocalStorageService()
        {
            using (var scene = new ClientScene())
            {
                // The conductor is built inactive and activated only after the LocalStorageService
                // is attached as its child.
                var conductor = scene.Add<Conductor>("Conductor", active: false);
                scene.Add<LocalStorageService>("Storage", conductor);
                conductor.gameObject.SetActive(true);

                // "Saved" writes gold 7 and two badges under key "profile". "Loaded" starts with
                // gold 0 and no badges under the same key, so anything it reads back must come
                // from the first holder's save.
                Profile(scene, "Saved", 7, "rookie", "explorer").Save();
                var loaded = Profile(scene, "Loaded", 0);
                loaded.Load();
                // Badges come back in their saved order, and gold reads 7, replacing the loading
                // holder's own 0.
                Assert.Equal(new[] { "rookie", "explorer" }, loaded["badges"].GetGenericValue(new CATContext(loaded.gameObject)));
                Assert.Equal(7, loaded["gold"].GetGenericValue(new CATContext(loaded.gameObject)));
            }
        }

        /// <summary>
        /// Builds an inactive ValueHolder at StorageLevel.Global with key "profile" and adds
        /// persistent "badges" and "gold" children. It activates the holder only once both children
        /// are configured.
        /// </summary>
        private static ValueHolder Profile(ClientScene scene, string name, int gold, params string[] badges)
        {
            var holder = scene.Add<ValueHolder>(name, active: false);
            holder.storageLevel = StorageLevel.Global;
            holder.storageKey = "profile";
            var list = scene.Add<StringListValueComponent>("badges", holder); // loaded before gold
            list.persist = true;
            list.value = badges.ToList();
            var value = scene.Add<IntegerValueComponent>("gold", holder);
            value.persist = true;
            value.value = gold;
            holder.gameObject.SetActive(true);
            return holder;
        }

        [Fact]
        public void StateMachineChangesState()
        {
            using (var scene = new ClientScene())
            {
                // The machine is built inactive, so its initial state and both child states exist
                // before activation. One frame after activation it reports Idle.
                var machine = scene.Add<StateMachine>("Machine", active: false);
                machine.InitialState = new EnumState { value = "Idle" };
                scene.Add<State>("Idle", machine);
                // Only Walking has an Append child, so a log of exactly "walk" shows that entering
                // Walking ran its actions and that Idle ran none.
                scene.Append(scene.Add<State>("Walking", machine), "walk");
                machine.gameObject.SetActive(true);
                scene.Frames(1);
                Assert.Equal("Idle", machine.CurrentStateName);

                machine.ChangeState("Walking", new CATContext(machine.gameObject));
                Assert.Equal("Walking", machine.CurrentStateName);
                Assert.Equal("walk", scene.Log);
            }
        }

        [Fact]
        public void DataBoundTextFollowsItsSource()
        {
            using (var scene = new ClientScene())
            {
                var title = ClientScene.Global("title");
                title.SetValue(new CATContext(), "Hello");
                var label = scene.Add<UITextDataBind>("Label", active: false);
                // The label's text is bound through a LocalizedValue that refers to the global
                // "title", which already holds "Hello".
                label.textValue = new LocalizedValue { referenceTarget = new CATarget(CATargetType.Global), referenceName = "title" };
                label.gameObject.SetActive(true);
                label.SetContext(new CATContext(label.gameObject));
                var text = label.GetComponent<Text>();
                Assert.Equal("Hello", text.text);

                // The Text changes to "Bye" with no frame stepped after the global is set.
                title.SetValue(new CATContext(), "Bye");
                Assert.Equal("Bye", text.text);
            }
        }

        [Fact]
        public void RandomPicksWithNothingToPickFromEndSoALaterRunPicks()
        {
            using (var scene = new ClientScene())
            {
                var word = ClientScene.Global("word");
                var picked = new GameObjectValue(CATargetType.Global) { referenceName = "picked" };
                var pickWord = scene.Add<SetRandomStringAction>("PickWord");
                pickWord.targetValue = word;
                // Both pickers start with empty source lists. Running them then must end both at
                // once instead of leaving them running.
                pickWord.strings = new StringListValue(CATargetType.None) { value = new List<string>() };
                var pickObject = scene.Add<SetRandomGameObjectAction>("PickObject");
                pickObject.targetValue = picked;
                pickObject.gameObjects = new GameObjectListValue(CATargetType.None) { value = new List<GameObject>() };
                word.SetValue(new CATContext(), "none");

                pickWord.Run(new CATContext(pickWord.gameObject));
                pickObject.Run(new CATContext(pickObject.gameObject));
                Assert.False(pickWord.IsRunning || pickObject.IsRunning);

                // Each list now has exactly one entry, so the second runs can only pick "candy"
                // and the PickWord object.
                pickWord.strings.value.Add("candy");
                pickObject.gameObjects.value.Add(pickWord.gameObject);
                pickWord.Run(new CATContext(pickWord.gameObject));
                pickObject.Run(new CATContext(pickObject.gameObject));
                Assert.Equal("candy", word.GetValue(new CATContext()));
                Assert.Same(pickWord.gameObject, picked.GetValue(new CATContext()));
            }
        }

        [Fact]
        public void AStoppedTimerHoldsItsLastReading()
        {
            using (var scene = new ClientScene())
            {
                var timer = scene.Add<TimerValue>("Timer");
                timer.startValue = new FloatValue(5);
                var context = new CATContext(timer.gameObject);
                timer.StartTiming(context);
                // Three frames pass while the timer runs. The reading taken just before StopTiming
                // must equal the one taken after it.
                scene.Frames(3);
                var running = timer.GetValue(context);
                timer.StopTiming(context);
                Assert.Equal(running, timer.GetValue(context));
            }
        }

        [Fact]
        public void TargetsAddedToAListAreAnnouncedToItsListeners()
        {
            using (var scene = new ClientScene())
            {
                var crowd = new GameObjectListValue(CATargetType.Global) { referenceName = "crowd" };
                // The global "crowd" starts as an empty list. A global subscription under the same
                // name counts each announcement.
                crowd.SetValue(new CATContext(), new List<GameObject>());
                var heard = 0;
                var subscription = CATEventManager.SubscribeGlobal("crowd", _ => heard++);
                var add = scene.Add<AddTargetsToGameObjectListValue>("Add");
                // The Owner target makes the action add its own object to the list.
                add.target = new CATarget(CATargetType.Owner);
                add.valueList = crowd;
                add.Run(new CATContext(add.gameObject));
                // The subscription is removed before asserting, so heard counts only this one Run
                // and must be exactly 1.
                subscription.Unsubscribe();

                Assert.Equal(new[] { add.gameObject }, crowd.GetValue(new CATContext()));
                Assert.Equal(1, heard);
            }
        }

        [Fact]
        public void ACameraTypeRunFromAnotherObjectDrivesTheTargetedCamera()
        {
            using (var scene = new ClientScene())
            {
                var camera = scene.Add<CATCamera>("Camera");
                var view = scene.Add<FirstPersonCamera>("View");
                // Target Targeted takes the camera object from the context's targeted list.
                // initialCameraTarget Owner refers to the View object that runs the action.
                view.target = new CATarget(CATargetType.Targeted);
                view.initialCameraTarget = new CATarget(CATargetType.Owner);
                view.Run(new CATContext(view.gameObject, new List<GameObject> { camera.gameObject }));
                Assert.Same(view, camera.ActiveCameraType);
            }
        }

        [Fact]
        public void AToggleGroupTriggerFiresOffSoContinuousActionsBesideItAreNotWarnedOf()
        {
            using (var scene = new ClientScene())
            {
                var menu = scene.Add("Menu");
                // menu.transform is passed as the parent, so the trigger and the random-string
                // action below are siblings under Menu.
                var trigger = scene.Add<UIToggleGroupTrigger>("OnSound", menu.transform);
                trigger.target = new CATarget(CATargetType.Owner);
                trigger.toggleName = new StringValue("Sound");
                scene.Add<SetRandomStringAction>("Pick", menu.transform).revertOnStop = true;
                // Among Validate's reports, none may carry the "only fires ON" message, even
                // though a sibling action has revertOnStop set.
                Assert.DoesNotContain(trigger.Validate(), r => r.message.Contains("only fires ON"));
            }
        }

        [Fact]
        public void ACollisionTriggerIgnoresObjectsOnLayersOutsideItsMask()
        {
            using (var scene = new ClientScene())
            {
                // The StateMachine serves as the component whose FireEvent delivers the collision
                // events to the trigger.
                var events = scene.Add<StateMachine>("Body");
                var trigger = scene.Add<CollisionTrigger>("OnHit", events);
                trigger.target = new CATarget(CATargetType.Owner);
                trigger.collideTarget = new CATarget(CATargetType.None);
                // ~(1 << 8) clears only bit 8, so every layer except 8 passes the mask. The Ghost
                // on layer 8 fires nothing, and the Rock on layer 0 fires once.
                trigger.layerMask = new LayerMaskValue(~(1 << 8));
                var fired = new List<bool>();
                // The listener records only the state flag of each firing, so one true entry means
                // a single "on" firing.
                trigger.StartListening(new CATContext(events.gameObject), (t, state, targets) => fired.Add(state));

                var ghost = scene.Add<Collider>("Ghost");
                ghost.gameObject.layer = 8;
                events.FireEvent("OnCollisionEnter", new Collision { collider = ghost });
                Assert.Empty(fired);
                events.FireEvent("OnCollisionEnter", new Collision { collider = scene.Add<Collider>("Rock") });
                Assert.Equal(new[] { true }, fired);
            }
        }

        [Fact]
        public void APositionConditionPassesTheTestedTargetAndNotTheReference()
        {
            using (var scene = new ClientScene())
            {
                var tested = scene.Add("Tested");
                var reference = scene.Add("Reference");
                // Both objects sit at (1, 2, 3). The context owner is Reference, and its targeted
                // list holds Tested.
                tested.transform.position = reference.transform.position = new Vector3(1, 2, 3);
                var condition = scene.Add<PositionCondition>("There");
                condition.target = new CATarget(CATargetType.Targeted);
                condition.position = new CATargetPosition { type = CATargetType.Owner };
                var passed = new List<GameObject>();
                condition.Check(new CATContext(reference, new List<GameObject> { tested }), passed);
                // Only Tested, the targeted object, lands in passed. Reference, which supplies the
                // position, does not.
                Assert.Equal(new[] { tested }, passed);
            }
        }

        /// <summary>
        /// Counter keeps its IntegerValue inside a plain Tally object, so the path "tally.count"
        /// has to go through a nested field.
        /// </summary>
        class Counter : MonoBehaviour { public Tally tally = new Tally(); }

        class Tally { public IntegerValue count = new IntegerValue(3); }

        [Fact]
        public void ABindingToAWrappedValueFiresOnlyWhenTheValueChanges()
        {
            using (var scene = new ClientScene())
            {
                var counter = scene.Add<Counter>("Counter");
                var events = counter.gameObject.AddComponent<DataBindingEvents>();
                var fired = new List<object>();
                events.Subscribe("tally.count", e => fired.Add(e.data));
                // The binding is checked on every frame. Three frames with the count unchanged at
                // 3 fire nothing.
                events.BindData(counter, "tally.count", BindingCheckFrequency.Update);
                scene.Frames(3);
                Assert.Empty(fired);
                counter.tally.count.value = 4;
                scene.Frames(3);
                // After the value becomes 4, three more frames fire exactly once, carrying 4 as
                // the data.
                Assert.Equal(new object[] { 4 }, fired);
            }
        }

        [Fact]
        public void ObjectPoolHandsOutAndTakesBackObjects()
        {
            using (var scene = new ClientScene())
            {
                var pool = scene.Add<ObjectPool>("Pool");
                // The prefab is an inactive Coin. With a minimum of 2, two frames leave two
                // objects waiting in the pool.
                pool.prefab = scene.Add("Coin", active: false);
                pool.minimumPoolSize = 2;
                scene.Frames(2);
                Assert.Equal(2, pool.pool.Count);

                var purse = scene.Add("Purse");
                // Acquire must activate the coin, parent it under Purse and take it out of the
                // pool, leaving 1.
                var coin = pool.Acquire(purse.transform);
                Assert.True(coin.activeSelf && coin.transform.parent == purse.transform && pool.pool.Count == 1);
                // Return must deactivate the coin, parent it back under the pool and restore the
                // count to 2.
                pool.Return(coin);
                Assert.True(!coin.activeSelf && coin.transform.parent == pool.transform && pool.pool.Count == 2);
            }
        }
    }
}
