// Stand-in for Unity's engine: navigation, analytics, scene and audio mixer types; values set are kept and nothing more happens.
using System.Collections.Generic;

namespace UnityEngine.AI
{
    public struct NavMeshHit { }

    public enum NavMeshPathStatus { PathComplete = 0, PathPartial = 1, PathInvalid = 2 }

    public sealed class NavMeshPath
    {
        public Vector3[] corners => new Vector3[0];
        public NavMeshPathStatus status => NavMeshPathStatus.PathInvalid;
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;

        /// <summary>
        /// No navmesh exists here: CalculatePath always fails and leaves the path empty and
        /// invalid, and Raycast reports no hit, whereas Unity searches the baked navmesh.
        /// </summary>
        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path) => false;

        public static bool Raycast(Vector3 sourcePosition, Vector3 targetPosition, out NavMeshHit hit, int areaMask)
        {
            hit = default;
            return false;
        }
    }

    public sealed class NavMeshAgent : Behaviour
    {
        [SerializeField] private float m_Speed = 3.5f;

        public float speed { get => m_Speed; set => m_Speed = value; }
        public Vector3 velocity { get; set; }
        public Vector3 destination { get; set; }

        /// <summary>
        /// Records the target and reports success, but the agent never moves toward it and Move
        /// does nothing; in Unity the agent travels along the navmesh.
        /// </summary>
        public bool SetDestination(Vector3 target)
        {
            destination = target;
            return true;
        }

        public void ResetPath() => destination = transform.position;
        public void Move(Vector3 offset) { }
    }
}

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok = 0 }
    public enum StoreType { Soft = 0, Premium = 1 }
    public enum AcquisitionType { Soft = 0, Premium = 1 }
    public enum ScreenName { None = 0 }

    public static class Analytics
    {
        public static AnalyticsResult SetUserId(string userId) => AnalyticsResult.Ok;
    }

    public static class PerformanceReporting
    {
        public static bool enabled { get; set; }
    }

    public static class AnalyticsEvent
    {
        public static AnalyticsResult Custom(string eventName, IDictionary<string, object> eventData) => AnalyticsResult.Ok;
        public static AnalyticsResult FirstInteraction(string actionId, IDictionary<string, object> eventData) => AnalyticsResult.Ok;
        public static AnalyticsResult TutorialComplete(string tutorialId, IDictionary<string, object> eventData) => AnalyticsResult.Ok;
        public static AnalyticsResult StoreOpened(StoreType storeType, IDictionary<string, object> eventData) => AnalyticsResult.Ok;
        public static AnalyticsResult ScreenVisit(ScreenName screenName, IDictionary<string, object> eventData) => AnalyticsResult.Ok;
        public static AnalyticsResult ScreenVisit(string customScreenName, IDictionary<string, object> eventData) => AnalyticsResult.Ok;

        public static AnalyticsResult StoreItemClick(StoreType storeType, string itemId, string itemName, IDictionary<string, object> eventData)
            => AnalyticsResult.Ok;

        public static AnalyticsResult IAPTransaction(string transactionContext, float price, string itemId, string itemType, string level,
            string transactionId, IDictionary<string, object> eventData) => AnalyticsResult.Ok;

        public static AnalyticsResult ItemSpent(AcquisitionType currencyType, string transactionContext, float amount, string itemId,
            string itemType, string level, string transactionId, IDictionary<string, object> eventData) => AnalyticsResult.Ok;
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
        public bool IsValid() => !string.IsNullOrEmpty(name);
    }

    public static class SceneManager
    {
        private static readonly List<string> loaded = new List<string>();

        public static int sceneCount => loaded.Count;

        public static Scene GetSceneAt(int index) => new Scene { name = loaded[index] };

        public static Scene GetSceneByName(string name) => loaded.Contains(name) ? new Scene { name = name } : default;

        /// <summary>
        /// Only records the name as the single loaded scene; Unity also unloads the current scene's
        /// objects and loads the new scene's content.
        /// </summary>
        public static void LoadScene(string sceneName)
        {
            loaded.Clear();
            loaded.Add(sceneName);
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object { }
}
