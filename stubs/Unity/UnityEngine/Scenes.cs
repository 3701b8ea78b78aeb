// Stand-in for the Unity engine's scene management: Scene, SceneManager, AsyncOperation (the engine is not on this machine).
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; private set; }
        public float progress { get; private set; }
        public event Action<AsyncOperation> completed;

        internal void Finish()
        {
            isDone = true;
            progress = 1f;
            completed?.Invoke(this);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    // A loaded (or once loaded) scene: its roots in order.
    internal sealed class SceneData
    {
        internal readonly string name;
        internal readonly int buildIndex;
        internal readonly List<GameObject> roots = new List<GameObject>();
        internal bool loaded = true;

        internal SceneData(string name, int buildIndex)
        {
            this.name = name;
            this.buildIndex = buildIndex;
        }
    }

    public struct Scene : IEquatable<Scene>
    {
        readonly SceneData data;

        internal Scene(SceneData data) { this.data = data; }

        internal SceneData Data => data;

        public string name => data?.name;
        public int buildIndex => data?.buildIndex ?? -1;
        public bool isLoaded => data != null && data.loaded;
        public bool IsValid() => data != null;
        /// <summary>
        /// A scene that is not loaded still returns its stored roots here, and an invalid one
        /// returns an empty array. Unity throws an ArgumentException for a scene that is not
        /// loaded.
        /// </summary>
        public GameObject[] GetRootGameObjects() => data?.roots.ToArray() ?? new GameObject[0];

        public static bool operator ==(Scene a, Scene b) => a.data == b.data;
        public static bool operator !=(Scene a, Scene b) => a.data != b.data;
        public bool Equals(Scene other) => data == other.data;
        public override bool Equals(object o) => o is Scene s && Equals(s);
        public override int GetHashCode() => data?.GetHashCode() ?? 0;
    }

    public static class SceneUtility
    {
        /// <summary>
        /// Here every path is made from the scene's name under one fixed folder. Unity returns the
        /// path the scene actually has in the build settings.
        /// </summary>
        public static string GetScenePathByBuildIndex(int buildIndex) =>
            buildIndex >= 0 && buildIndex < EngineHost.buildList.Count ? "Assets/Scenes/" + EngineHost.buildList[buildIndex].name + ".unity" : "";
    }

    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;

        public static int sceneCountInBuildSettings => EngineHost.buildList.Count;

        public static Scene GetActiveScene() => new Scene(EngineHost.activeScene);

        public static Scene GetSceneByName(string name) => new Scene(EngineHost.loadedScenes.Find(s => s.name == name));

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded || scene.Data == EngineHost.dontDestroyScene) return false;
            EngineHost.activeScene = scene.Data;
            return true;
        }

        static int IndexOf(string sceneName)
        {
            var i = EngineHost.buildList.FindIndex(s => s.name == sceneName || s.name.EndsWith("/" + sceneName));
            if (i < 0) Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings.");
            return i;
        }

        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) => LoadSceneAsync(sceneBuildIndex, mode);

        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => LoadSceneAsync(sceneName, mode);

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            var i = IndexOf(sceneName);
            return i < 0 ? null : LoadSceneAsync(i, mode);
        }

        // Takes effect at the end of the current frame, as in the engine.
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (sceneBuildIndex < 0 || sceneBuildIndex >= EngineHost.buildList.Count)
            {
                Debug.LogError("Scene with build index " + sceneBuildIndex + " couldn't be loaded because it has not been added to the build settings.");
                return null;
            }
            var op = new AsyncOperation();
            EngineHost.pendingSceneOps.Add(() => EngineHost.LoadNow(sceneBuildIndex, mode, op));
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            if (!scene.isLoaded) return null;
            var op = new AsyncOperation();
            EngineHost.pendingSceneOps.Add(() =>
            {
                EngineHost.UnloadNow(scene.Data);
                op.Finish();
            });
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));

        [Obsolete("Use SceneManager.UnloadSceneAsync.")]
        public static bool UnloadScene(Scene scene)
        {
            if (!scene.isLoaded) return false;
            EngineHost.UnloadNow(scene.Data);
            return true;
        }

        [Obsolete("Use SceneManager.UnloadSceneAsync.")]
        public static bool UnloadScene(string sceneName) => UnloadScene(GetSceneByName(sceneName));

        internal static void RaiseLoaded(Scene scene, LoadSceneMode mode) => Raise(sceneLoaded, scene, mode);

        internal static void RaiseUnloaded(Scene scene) => Raise(sceneUnloaded, scene, null);

        static void Raise(Delegate handlers, Scene scene, object mode)
        {
            if (handlers == null) return;
            foreach (var h in handlers.GetInvocationList())
            {
                try
                {
                    if (h is UnityAction<Scene, LoadSceneMode> loaded) loaded(scene, (LoadSceneMode)mode);
                    else ((UnityAction<Scene>)h)(scene);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}
