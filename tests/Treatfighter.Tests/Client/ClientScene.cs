extern alias EldeViaClient;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using EldeViaClient::EldeVia.CAT;
using EldeViaClient::EldeVia.CAT.Values;
using UnityEngine;
using Xunit;

namespace Treatfighter.Tests.Client
{
    /// <summary>
    /// One test's scene, built in code: its objects, its frames and a temporary persistentDataPath,
    /// all cleared on Dispose together with the global values.
    /// </summary>
    sealed class ClientScene : IDisposable
    {
        private readonly List<GameObject> roots = new List<GameObject>();
        private readonly string dataPath = Path.Combine(Path.GetTempPath(), "eldevia-" + Guid.NewGuid().ToString("N"));

        public ClientScene()
        {
            // The engine takes the thread of the last Step as its main thread.
            EngineLoop.Step();
            Application.persistentDataPath = dataPath;
        }

        public GameObject Add(string name, Component parent = null, bool active = true)
        {
            var go = new GameObject(name);
            go.SetActive(active);
            if (parent == null) roots.Add(go);
            else go.transform.SetParent(parent.transform);
            return go;
        }

        public T Add<T>(string name, Component parent = null, bool active = true) where T : Component
            => Add(name, parent, active).AddComponent<T>();

        public void Frames(int count)
        {
            for (int i = 0; i < count; i++) EngineLoop.Step();
        }

        public void Until(Func<bool> done)
        {
            var clock = Stopwatch.StartNew();
            while (!done() && clock.Elapsed < TimeSpan.FromSeconds(5)) EngineLoop.Step();
            Assert.True(done());
        }

        /// <summary>The global string the Append actions write to.</summary>
        public string Log => (string)Global("log").GetValue(new CATContext());

        /// <summary>Adds under parent a client action that appends text to the global "log".</summary>
        public ModifyStringValueAction Append(Component parent, string text)
        {
            if (!ValueHolder.Globals.ContainsKey("log")) Global("log").SetValue(new CATContext(), "");
            var action = Add<ModifyStringValueAction>(text, parent);
            action.sourceValue = Global("log");
            action.targetValue = Global("log");
            action.operation = StringOperation.Append;
            action.modification = new StringValue(text);
            return action;
        }

        public static StringValue Global(string name) => new StringValue(CATargetType.Global) { referenceName = name };

        public void Dispose()
        {
            foreach (var go in roots) UnityEngine.Object.Destroy(go);
            UnityEngine.Object.Destroy(ValueHolder.Globals.gameObject);
            EngineLoop.Step();
            Application.persistentDataPath = null;
            if (Directory.Exists(dataPath)) Directory.Delete(dataPath, true);
        }
    }
}
