// Stand-in for the Unity engine's GameObject: components, active state, tags, lookups (the engine is not on this machine).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] internal SceneData sceneData;
        [NonSerialized] Transform transformComponent;
        internal bool active = true;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, Type.EmptyTypes) { }

        public GameObject(string name, params Type[] components) : this(name, EngineHost.CreationScene, components) { }

        internal GameObject(string name, SceneData scene, params Type[] components)
        {
            this.name = name;
            bool rect = components.Any(t => typeof(RectTransform).IsAssignableFrom(t));
            transformComponent = rect ? new RectTransform() : new Transform();
            transformComponent.go = this;
            this.components.Add(transformComponent);
            sceneData = scene;
            scene?.roots.Add(this);
            foreach (var t in components)
                if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        public Transform transform => transformComponent;

        public GameObject gameObject => this;

        /// <summary>
        /// Any string is accepted as a tag here, while Unity throws for a tag that is not defined
        /// in the project.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        /// <summary>
        /// Any int is accepted here. Unity requires a layer from 0 to 31 and reports an error
        /// otherwise.
        /// </summary>
        public int layer { get; set; }

        public bool activeSelf => active;

        public bool activeInHierarchy => active && (transformComponent.parent == null || transformComponent.parent.go.activeInHierarchy);

        // Part of a loaded scene (not a prefab asset, not destroyed): only these receive messages.
        internal bool Live => !destroyed && transformComponent.root.go.sceneData != null;

        internal bool Running => Live && activeInHierarchy;

        public Scene scene => new Scene(transformComponent.root.go.sceneData);

        public void SetActive(bool value)
        {
            if (active == value) return;
            bool was = Running;
            active = value;
            EngineHost.ActivationChanged(this, was);
        }

        /// <summary>
        /// This is a plain string comparison. Unity reports an error when the tag is not defined.
        /// </summary>
        public bool CompareTag(string tag) => this.tag == tag;

        // Components

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform) && !(transformComponent is RectTransform)) ReplaceTransform(new RectTransform());
                return transformComponent;
            }
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (t != null && GetComponent(t) == null) AddComponent(t);
            var c = (Component)Activator.CreateInstance(type, true);
            Cloner.FillDefaults(c, 0);
            c.go = this;
            components.Add(c);
            if (Running) EngineHost.Wake(c);
            return c;
        }

        void ReplaceTransform(Transform t)
        {
            var old = transformComponent;
            t.go = this;
            t.localPosition = old.localPosition;
            t.localRotation = old.localRotation;
            t.localScale = old.localScale;
            t.parentTransform = old.parentTransform;
            if (old.parentTransform != null) old.parentTransform.children[old.parentTransform.children.IndexOf(old)] = t;
            t.children.AddRange(old.children);
            foreach (var ch in t.children) ch.parentTransform = t;
            components[0] = t;
            transformComponent = t;
            old.destroyed = true;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type)
        {
            foreach (var c in components)
                if (type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        public Component[] GetComponents(Type type) => components.Where(type.IsInstanceOfType).ToArray();

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);

        public Component GetComponentInChildren(Type type) => GetComponentInChildren(type, false);

        public Component GetComponentInChildren(Type type, bool includeInactive) => InChildren(type, includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive) => InChildren(typeof(T), includeInactive).Cast<T>().ToArray();

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => InChildren(type, includeInactive).ToArray();

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);

        public T GetComponentInParent<T>(bool includeInactive) => (T)(object)GetComponentInParent(typeof(T), includeInactive);

        public Component GetComponentInParent(Type type) => GetComponentInParent(type, false);

        public Component GetComponentInParent(Type type, bool includeInactive) => InParents(type, includeInactive).FirstOrDefault();

        public T[] GetComponentsInParent<T>(bool includeInactive = false) => InParents(typeof(T), includeInactive).Cast<T>().ToArray();

        IEnumerable<Component> InChildren(Type type, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            foreach (var c in components.ToArray())
                if (type.IsInstanceOfType(c)) yield return c;
            foreach (var child in transformComponent.children.ToArray())
                foreach (var c in child.go.InChildren(type, includeInactive))
                    yield return c;
        }

        IEnumerable<Component> InParents(Type type, bool includeInactive)
        {
            for (var t = transformComponent; t != null; t = t.parentTransform)
            {
                if (!includeInactive && !t.go.activeInHierarchy) continue;
                foreach (var c in t.go.components.ToArray())
                    if (type.IsInstanceOfType(c)) yield return c;
            }
        }

        // Messages

        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);

        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);

        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            if (!Messages.Send(this, methodName, value) && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        // Static lookups (active objects of the loaded scenes only)

        public static GameObject Find(string name)
        {
            if (name.Contains('/'))
            {
                bool rooted = name.StartsWith("/");
                var parts = name.Trim('/').Split('/');
                foreach (var go in EngineHost.SceneObjects())
                {
                    if (go.name != parts[parts.Length - 1] || !go.activeInHierarchy) continue;
                    var t = go.transform;
                    int i = parts.Length - 1;
                    while (i > 0 && t.parentTransform != null && t.parentTransform.name == parts[i - 1]) { t = t.parentTransform; i--; }
                    if (i == 0 && (!rooted || t.parentTransform == null)) return go;
                }
                return null;
            }
            return EngineHost.SceneObjects().FirstOrDefault(go => go.name == name && go.activeInHierarchy);
        }

        public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);

        public static GameObject FindGameObjectWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();

        /// <summary>
        /// An undefined tag simply matches nothing in this stub, giving an empty array here and
        /// null from FindWithTag and FindGameObjectWithTag. Unity throws for a tag that is not
        /// defined.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) =>
            EngineHost.SceneObjects().Where(go => go.tag == tag && go.activeInHierarchy).ToArray();
    }
}
