extern alias EldeViaClient;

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
    /// <summary>
    /// These tests build their own scenes, and each scene is disposed when its test ends.
    /// </summary>
    public class ClientTests
    {
        [Fact]
        public void ActionListRunsItsActionsInOrder()
        {
            using (var scene = new ClientScene())
            {
                var list = scene.Add<ActionList>("List");
                scene.Append(list, "a");
                var delay = scene.Add<DelayedAction>("Delay", list);
                delay.duration = new FloatValue(0.05f);
                scene.Append(delay, "b");
                scene.Append(list, "c");

                list.Run(new CATContext(list.gameObject));
                // Only "a" is logged at once: the list stops at the delay and goes on to "c" only
                // after the delay's own "b" has run.
                Assert.Equal("a", scene.Log);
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
                scene.Add<BoolValueCondition>("Check", conditional).targetValue = new BoolValue(false);
                // The first action appended is the then branch and the second the else branch; the
                // false condition makes only "else" run.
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
                trigger.target = new CATarget(CATargetType.None);
                trigger.eventName = new StringValue("Ping");
                scene.Append(triggered, "ran");

                triggered.Run(new CATContext(triggered.gameObject));
                // Running the triggered action only starts listening; nothing runs until the event
                // fires.
                Assert.Equal("", scene.Log);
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
                // All three values use the name "n", and each keeps its own slot: local, global,
                // and the owner's ValueHolder.
                var local = new IntegerValue(CATargetType.Local) { referenceName = "n" };
                var global = new IntegerValue(CATargetType.Global) { referenceName = "n" };
                var held = new IntegerValue(CATargetType.Owner) { referenceName = "n" };
                local.SetValue(context, 1);
                global.SetValue(context, 2);
                held.SetValue(context, 3);

                Assert.Equal(new[] { 1, 2, 3 }, new[] { local.GetValue(context), global.GetValue(context), held.GetValue(context) });
                Assert.True(owner.ContainsKey("n"));
            }
        }

        [Fact]
        public void ValueHolderIsSavedAndLoadedByLocalStorageService()
        {
            using (var scene = new ClientScene())
            {
                // The conductor is built inactive and activated only once the storage service is
                // on it.
                var conductor = scene.Add<Conductor>("Conductor", active: false);
                scene.Add<LocalStorageService>("Storage", conductor);
                conductor.gameObject.SetActive(true);

                // Both holders share the global "profile" key, so the empty holder loads what the
                // first one saved.
                Profile(scene, "Saved", 7, "rookie", "explorer").Save();
                var loaded = Profile(scene, "Loaded", 0);
                loaded.Load();
                Assert.Equal(new[] { "rookie", "explorer" }, loaded["badges"].GetGenericValue(new CATContext(loaded.gameObject)));
                Assert.Equal(7, loaded["gold"].GetGenericValue(new CATContext(loaded.gameObject)));
            }
        }

        private static ValueHolder Profile(ClientScene scene, string name, int gold, params string[] badges)
        {
            // The holder stays inactive until its value components are set, then it is activated.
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
                var machine = scene.Add<StateMachine>("Machine", active: false);
                machine.InitialState = new EnumState { value = "Idle" };
                scene.Add<State>("Idle", machine);
                scene.Append(scene.Add<State>("Walking", machine), "walk");
                machine.gameObject.SetActive(true);
                // One frame runs so the machine enters its initial state.
                scene.Frames(1);
                Assert.Equal("Idle", machine.CurrentStateName);

                machine.ChangeState("Walking", new CATContext(machine.gameObject));
                Assert.Equal("Walking", machine.CurrentStateName);
                // Changing to Walking runs that state's actions.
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
                label.textValue = new LocalizedValue { referenceTarget = new CATarget(CATargetType.Global), referenceName = "title" };
                label.gameObject.SetActive(true);
                label.SetContext(new CATContext(label.gameObject));
                var text = label.GetComponent<Text>();
                Assert.Equal("Hello", text.text);

                title.SetValue(new CATContext(), "Bye");
                // The label follows a change to the global value with no frame run in between.
                Assert.Equal("Bye", text.text);
            }
        }

        [Fact]
        public void ObjectPoolHandsOutAndTakesBackObjects()
        {
            using (var scene = new ClientScene())
            {
                var pool = scene.Add<ObjectPool>("Pool");
                pool.prefab = scene.Add("Coin", active: false);
                pool.minimumPoolSize = 2;
                // Two frames let the pool fill to its minimum size of 2.
                scene.Frames(2);
                Assert.Equal(2, pool.pool.Count);

                var purse = scene.Add("Purse");
                var coin = pool.Acquire(purse.transform);
                Assert.True(coin.activeSelf && coin.transform.parent == purse.transform && pool.pool.Count == 1);
                pool.Return(coin);
                // Returning the coin deactivates it, parents it back under the pool and brings the
                // count back to 2.
                Assert.True(!coin.activeSelf && coin.transform.parent == pool.transform && pool.pool.Count == 2);
            }
        }
    }
}
