// Stand-in for the Unity engine's player loop: the host API that drives frames, scenes, resources and object lifetimes (the engine is not on this machine).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static partial class EngineHost
    {
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<(Object obj, float at)> pendingDestroys = new List<(Object, float)>();
        internal static readonly List<(string name, Action build)> buildList = new List<(string, Action)>();
        internal static readonly List<(string path, Object asset)> resources = new List<(string, Object)>();
        internal static readonly List<SceneData> loadedScenes = new List<SceneData>();
        internal static readonly List<Action> pendingSceneOps = new List<Action>();
        internal static SceneData activeScene, buildingScene, dontDestroyScene;
        static readonly MainThreadContext context = new MainThreadContext();
        static bool quitSent;

        // DOTween advances here, between the coroutines and LateUpdate.
        internal static event Action Tweens;

        public static string PlayerPrefsPath { get; set; }

        public static List<string> GuiBoxes { get; } = new List<string>();

        public static bool QuitRequested { get; internal set; }

        // Appends a scene to the build list; its index is its position.
        public static void RegisterScene(string name, Action build) => buildList.Add((name, build));

        // Registers an asset for Resources; a GameObject becomes a prefab: out of the scenes, never updated.
        public static void RegisterResource(string path, Object asset)
        {
            if (asset is GameObject go) MakePrefab(go);
            resources.Add((path, asset));
        }

        // A new GameObject that is a prefab asset from the start (its components get no Awake while it is built).
        public static GameObject NewPrefab(string name) => new GameObject(name, null, Type.EmptyTypes);

        static void MakePrefab(GameObject go)
        {
            var root = go.transform.root.gameObject;
            if (root.sceneData == null) return;
            bool was = root.Running;
            root.sceneData.roots.Remove(root);
            root.sceneData = null;
            ActivationChanged(root, was);
        }

        // Input.GetKeyDown/GetKey answer true for the key during the next frame only.
        public static void PressKey(KeyCode key) => Input.next.Add(key);

        // Sends a message (e.g. OnApplicationPause, OnApplicationFocus) to every running behaviour.
        public static void SendToAll(string message, object arg = null)
        {
            foreach (var mb in behaviours.ToArray())
                if (!mb.destroyed && mb.gameObject.Running) Messages.Call(mb, message, arg);
        }

        // Application.Quit: OnApplicationQuit to every running behaviour, once.
        internal static void Quit()
        {
            // Only the flag and the one OnApplicationQuit pass happen here, and frames go on
            // running if the host keeps calling Frame. In a Unity player the application closes
            // after OnApplicationQuit.
            QuitRequested = true;
            if (quitSent) return;
            quitSent = true;
            SendToAll("OnApplicationQuit");
        }

        // For tests: an empty world with one empty active scene.
        public static void Reset()
        {
            foreach (var s in loadedScenes.ToArray())
                foreach (var root in s.roots.ToArray()) DestroyNow(root);
            if (dontDestroyScene != null)
                foreach (var root in dontDestroyScene.roots.ToArray()) DestroyNow(root);
            foreach (var r in resources) if (r.asset is GameObject g) DestroyNow(g);
            behaviours.Clear();
            pendingDestroys.Clear();
            buildList.Clear();
            resources.Clear();
            loadedScenes.Clear();
            pendingSceneOps.Clear();
            Coroutines.running.Clear();
            GuiBoxes.Clear();
            DG.Tweening.DOTween.KillAll();
            UnityStandardAssets.CrossPlatformInput.CrossPlatformInputManager.Reset();
            Input.next.Clear();
            Input.down.Clear();
            Time.Reset();
            PlayerPrefs.Reload();
            QuitRequested = quitSent = false;
            context.Clear();
            Install();
            dontDestroyScene = new SceneData("DontDestroyOnLoad", -1);
            buildingScene = null;
            activeScene = new SceneData("Untitled", -1);
            loadedScenes.Add(activeScene);
        }

        static void Install()
        {
            context.thread = Thread.CurrentThread;
            if (SynchronizationContext.Current != context) SynchronizationContext.SetSynchronizationContext(context);
        }

        // One frame of the player loop.
        public static void Frame(float deltaTime)
        {
            Install();
            Time.Advance(deltaTime);
            Input.down.Clear();
            Input.down.UnionWith(Input.next);
            Input.next.Clear();
            context.RunPending();
            RunStarts();
            Time.fixedAccumulator += Time.deltaTime;
            Time.inFixedStep = true;
            while (Time.fixedAccumulator >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0f)
            {
                Time.fixedAccumulator -= Time.fixedDeltaTime;
                Time.fixedTime += Time.fixedDeltaTime;
                CallAll("FixedUpdate");
            }
            Time.inFixedStep = false;
            RunStarts();
            CallAll("Update");
            Coroutines.Resume(false);
            try
            {
                Tweens?.Invoke();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            CallAll("LateUpdate");
            GuiBoxes.Clear();
            // OnGUI runs once per frame here. Unity calls it once for each GUI event, so at least
            // a layout pass and a repaint pass run every frame.
            CallAll("OnGUI");
            Coroutines.Resume(true);
            // Delayed destroys whose time has come are carried out here, after OnGUI and the
            // end-of-frame coroutines. Unity carries out a delayed Destroy after the current
            // Update loop and before rendering.
            foreach (var d in pendingDestroys.ToArray())
                if (d.at <= Time.time)
                {
                    pendingDestroys.Remove(d);
                    DestroyNow(d.obj);
                }
            var ops = pendingSceneOps.ToArray();
            pendingSceneOps.Clear();
            foreach (var op in ops) op();
        }

        static void RunStarts()
        {
            for (bool any = true; any;)
            {
                any = false;
                foreach (var mb in behaviours.ToArray())
                    if (!mb.started && mb.enableSent && !mb.destroyed)
                    {
                        mb.started = any = true;
                        Messages.Call(mb, "Start");
                    }
            }
        }

        static void CallAll(string message)
        {
            foreach (var mb in behaviours.ToArray())
                if (mb.started && mb.enableSent && !mb.destroyed) Messages.Call(mb, message);
        }

        // Scenes

        internal static SceneData DontDestroyScene => dontDestroyScene ??= new SceneData("DontDestroyOnLoad", -1);

        // Where a new GameObject goes: the scene being built, else the active one.
        internal static SceneData CreationScene
        {
            get
            {
                if (buildingScene != null) return buildingScene;
                if (activeScene == null)
                {
                    activeScene = new SceneData("Untitled", -1);
                    loadedScenes.Add(activeScene);
                }
                return activeScene;
            }
        }

        // Every GameObject of the loaded scenes, roots first, depth first.
        internal static IEnumerable<GameObject> SceneObjects()
        {
            var scenes = new List<SceneData>(loadedScenes);
            if (dontDestroyScene != null) scenes.Add(dontDestroyScene);
            foreach (var s in scenes)
                foreach (var root in s.roots.ToArray())
                    foreach (var t in root.transform.Hierarchy())
                        if (!t.go.destroyed) yield return t.go;
        }

        internal static void LoadNow(int index, LoadSceneMode mode, AsyncOperation op)
        {
            if (mode == LoadSceneMode.Single)
                foreach (var s in loadedScenes.ToArray()) UnloadNow(s);
            var scene = new SceneData(buildList[index].name, index);
            loadedScenes.Add(scene);
            var previous = activeScene;
            if (mode == LoadSceneMode.Single || activeScene == null) activeScene = scene;
            buildingScene = scene;
            try
            {
                buildList[index].build?.Invoke();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                buildingScene = null;
            }
            if (mode == LoadSceneMode.Additive && previous != null && previous.loaded) activeScene = previous;
            if (op != null) op.Finish();
            SceneManager.RaiseLoaded(new Scene(scene), mode);
        }

        internal static void UnloadNow(SceneData scene)
        {
            if (!scene.loaded || scene == dontDestroyScene) return;
            foreach (var root in scene.roots.ToArray()) DestroyNow(root);
            scene.loaded = false;
            loadedScenes.Remove(scene);
            if (activeScene == scene) activeScene = loadedScenes.Count > 0 ? loadedScenes[0] : null;
            SceneManager.RaiseUnloaded(new Scene(scene));
        }

        // Lifetimes

        // Awake (once) and OnEnable of a component whose object runs.
        internal static void Wake(Component c)
        {
            if (!(c is Behaviour b) || b.destroyed) return;
            if (!b.awoken)
            {
                b.awoken = true;
                if (b is MonoBehaviour mb)
                {
                    behaviours.Add(mb);
                    Messages.Call(mb, "Awake");
                }
            }
            if (b.enabled) Enable(b);
        }

        internal static void Enable(Behaviour b)
        {
            if (b.destroyed || b.enableSent || !b.awoken || !b.enabled || !b.go.Running) return;
            b.enableSent = true;
            if (b is MonoBehaviour mb) Messages.Call(mb, "OnEnable");
        }

        internal static void Disable(Behaviour b)
        {
            if (!b.enableSent) return;
            b.enableSent = false;
            if (b is MonoBehaviour mb) Messages.Call(mb, "OnDisable");
        }

        // After an object's active state, parent or scene changed: the messages the change calls for.
        internal static void ActivationChanged(GameObject go, bool wasRunning)
        {
            bool now = go.Running;
            if (now == wasRunning) return;
            foreach (var t in go.transform.Hierarchy())
                foreach (var c in t.go.components.ToArray())
                {
                    if (now && t.go.Running) Wake(c);
                    else if (!now && c is Behaviour b)
                    {
                        Disable(b);
                        if (b is MonoBehaviour mb) Coroutines.StopAll(mb);
                    }
                }
        }

        internal static void DestroyNow(Object obj)
        {
            if ((object)obj == null || obj.destroyed) return;
            if (obj is GameObject go)
            {
                if (go.Running)
                {
                    go.active = false;
                    ActivationChanged(go, true);
                }
                var all = new List<Transform>(go.transform.Hierarchy());
                foreach (var t in all)
                    foreach (var c in t.go.components.ToArray()) DestroyComponent(c);
                foreach (var t in all) t.go.destroyed = true;
                var parent = go.transform.parentTransform;
                if (parent != null) parent.children.Remove(go.transform);
                else go.sceneData?.roots.Remove(go);
            }
            else if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            }
            else if (obj is Component c)
            {
                DestroyComponent(c);
                c.go.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            if (c.destroyed) return;
            if (c is Behaviour b) Disable(b);
            if (c is MonoBehaviour mb)
            {
                Coroutines.StopAll(mb);
                if (mb.awoken) Messages.Call(mb, "OnDestroy");
                behaviours.Remove(mb);
            }
            c.destroyed = true;
        }

        // The main thread's SynchronizationContext: posts run at the start of each frame.
        sealed class MainThreadContext : SynchronizationContext
        {
            readonly ConcurrentQueue<(SendOrPostCallback d, object state)> queue = new ConcurrentQueue<(SendOrPostCallback, object)>();
            internal Thread thread;

            public override void Post(SendOrPostCallback d, object state) => queue.Enqueue((d, state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (Thread.CurrentThread == thread)
                {
                    d(state);
                    return;
                }
                using (var done = new ManualResetEventSlim())
                {
                    Post(s => { try { d(s); } finally { done.Set(); } }, state);
                    done.Wait();
                }
            }

            public override SynchronizationContext CreateCopy() => this;

            internal void Clear()
            {
                while (queue.TryDequeue(out _)) { }
            }

            internal void RunPending()
            {
                for (int n = queue.Count; n > 0 && queue.TryDequeue(out var item); n--)
                {
                    try
                    {
                        item.d(item.state);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
        }
    }
}
