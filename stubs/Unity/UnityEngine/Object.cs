// Stand-in for the Unity engine's Object base class: null semantics, Instantiate, Destroy, Find (the engine is not on this machine).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        static int lastId;
        [NonSerialized] internal bool destroyed;
        [NonSerialized] readonly int instanceId = System.Threading.Interlocked.Increment(ref lastId);
        string objectName = "";

        public string name
        {
            get => this is Component c && (object)c.go != null ? c.go.objectName : objectName;
            set { if (this is Component c && (object)c.go != null) c.go.objectName = value; else objectName = value; }
        }

        public override string ToString() => name + " (" + GetType().FullName + ")";

        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;

        public override int GetHashCode() => instanceId;

        static bool Dead(Object o) => (object)o == null || o.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            if ((object)a == null && (object)b == null) return true;
            if ((object)b == null) return a.destroyed;
            if ((object)a == null) return b.destroyed;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => !Dead(o);

        // Instantiate

        public static Object Instantiate(Object original) => Cloner.Clone(original, null, false, null, null);
        public static Object Instantiate(Object original, Transform parent) => Cloner.Clone(original, parent, false, null, null);
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) => Cloner.Clone(original, parent, instantiateInWorldSpace, null, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Cloner.Clone(original, null, true, position, rotation);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => Cloner.Clone(original, parent, true, position, rotation);
        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null, false, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Clone(original, parent, false, null, null);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Cloner.Clone(original, parent, worldPositionStays, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Cloner.Clone(original, null, true, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Cloner.Clone(original, parent, true, position, rotation);

        // Destroy

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t)
        {
            if (Dead(obj)) return;
            EngineHost.pendingDestroys.Add((obj, Time.time + t));
        }

        public static void DestroyImmediate(Object obj) => EngineHost.DestroyNow(obj);

        /// <summary>
        /// allowDestroyingAssets is ignored in this stub, so the object is destroyed either way;
        /// Unity refuses to destroy an asset when the flag is false.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) => EngineHost.DestroyNow(obj);

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            // For an object that is not a root, this stub moves its whole root hierarchy to the
            // DontDestroyOnLoad scene; Unity logs a warning that DontDestroyOnLoad only works for
            // root GameObjects and leaves the object where it is.
            var root = go.transform.root.gameObject;
            if (root.sceneData == null) return;
            root.sceneData.roots.Remove(root);
            root.sceneData = EngineHost.DontDestroyScene;
            root.sceneData.roots.Add(root);
        }

        // Find

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));

        public static Object FindObjectOfType(Type type) => Live(type).FirstOrDefault();

        public static T[] FindObjectsOfType<T>() where T : Object => Live(typeof(T)).Cast<T>().ToArray();

        public static Object[] FindObjectsOfType(Type type) => Live(type).ToArray();

        // Active live objects of a type (GameObjects or components) in the loaded scenes.
        static IEnumerable<Object> Live(Type type)
        {
            foreach (var go in EngineHost.SceneObjects())
            {
                if (!go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) { yield return go; continue; }
                foreach (var c in go.components.ToArray())
                    if (type.IsInstanceOfType(c)) yield return c;
            }
        }
    }
}

namespace UnityEngine
{
    using System.Collections;
    using System.Reflection;
    using System.Runtime.CompilerServices;

    // Instantiate's copy: the engine's serialized fields are copied, references into the copied hierarchy remapped.
    internal static class Cloner
    {
        const int MaxDepth = 10;
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Assembly engine = typeof(Object).Assembly;

        internal static Object Clone(Object original, Transform parent, bool worldStays, Vector3? position, Quaternion? rotation)
        {
            if ((object)original == null || original.destroyed) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var source = original as GameObject ?? (original as Component)?.go;
            if (source == null)
            {
                var copy = (Object)Create(original.GetType());
                map[original] = copy;
                CopyFields(original, copy, map, 0);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var root = Structure(source, map);
            foreach (var pair in map.ToArray())
                if (pair.Key is Component) CopyFields(pair.Key, pair.Value, map, 0);
            root.name = source.name + "(Clone)";
            var t = root.transform;
            Vector3 pos = source.transform.position, scale = source.transform.lossyScale;
            var rot = source.transform.rotation;
            if (parent != null)
            {
                t.parentTransform = parent;
                parent.children.Add(t);
                if (position.HasValue)
                {
                    t.position = position.Value;
                    t.rotation = rotation.Value;
                }
                else if (worldStays)
                {
                    t.position = pos;
                    t.rotation = rot;
                    var ps = parent.lossyScale;
                    t.localScale = new Vector3(ps.x == 0 ? 0 : scale.x / ps.x, ps.y == 0 ? 0 : scale.y / ps.y, ps.z == 0 ? 0 : scale.z / ps.z);
                }
            }
            else
            {
                root.sceneData = EngineHost.CreationScene;
                root.sceneData.roots.Add(root);
                t.localPosition = position ?? pos;
                t.localRotation = rotation ?? rot;
                t.localScale = scale;
            }
            EngineHost.ActivationChanged(root, false);
            return (Object)map[original];
        }

        // The copied objects and components, not yet in any scene, so no message reaches them yet.
        static GameObject Structure(GameObject source, Dictionary<object, object> map)
        {
            var types = source.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes;
            var go = new GameObject(source.name, null, types) { active = source.active, tag = source.tag, layer = source.layer, };
            map[source] = go;
            map[source.transform] = go.transform;
            foreach (var c in source.components)
            {
                if (c is Transform) continue;
                var copy = (Component)Create(c.GetType());
                copy.go = go;
                go.components.Add(copy);
                map[c] = copy;
            }
            foreach (var child in source.transform.children)
            {
                var t = Structure(child.go, map).transform;
                t.go.sceneData = null;
                t.parentTransform = go.transform;
                go.transform.children.Add(t);
            }
            return go;
        }

        static object Create(Type type)
        {
            try
            {
                return Activator.CreateInstance(type, true);
            }
            catch (MissingMethodException)
            {
                return RuntimeHelpers.GetUninitializedObject(type);
            }
        }

        // The engine keeps all its own fields (but [NonSerialized] ones); of the game's, public or [SerializeField] ones of serializable types.
        static bool Serialized(FieldInfo f)
        {
            if (f.IsNotSerialized || f.IsInitOnly || f.IsLiteral) return false;
            if (f.DeclaringType.Assembly == engine) return true;
            return (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && SerializableType(f.FieldType);
        }

        static bool SerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && SerializableType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return SerializableType(t.GetGenericArguments()[0]);
            if (t.IsInterface || t.IsAbstract || typeof(Delegate).IsAssignableFrom(t) || t.Assembly == typeof(object).Assembly) return false;
            return t.Assembly == engine || t.IsDefined(typeof(SerializableAttribute), false);
        }

        static void CopyFields(object source, object target, Dictionary<object, object> map, int depth)
        {
            for (var type = source.GetType(); type != null && type != typeof(object); type = type.BaseType)
                foreach (var f in type.GetFields(Fields))
                    if (Serialized(f)) f.SetValue(target, CopyValue(f.GetValue(source), map, depth));
        }

        static object CopyValue(object value, Dictionary<object, object> map, int depth)
        {
            // A null string, array, List or plain serializable object stays null in the clone
            // here, whereas Unity's Instantiate goes through its serializer and gives the clone an
            // empty string, empty collection or new instance in its place.
            if (value == null) return null;
            if (value is Object o) return map.TryGetValue(o, out var mapped) ? mapped : o;
            var type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || value is string) return value;
            if (value is Delegate d) return Delegate.Combine(d.GetInvocationList().Select(x =>
                x.Target != null && map.TryGetValue(x.Target, out var target) ? Delegate.CreateDelegate(x.GetType(), target, x.Method) : x).ToArray());
            if (depth >= MaxDepth) return null;
            if (value is Array array)
            {
                var copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map, depth + 1), i);
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(type);
                foreach (var item in (IList)value) copy.Add(CopyValue(item, map, depth + 1));
                return copy;
            }
            if (type.IsValueType)
            {
                if (type.Assembly != engine) CopyFields(value, value, map, depth + 1);
                return value;
            }
            if (type.Assembly != engine && !type.IsDefined(typeof(SerializableAttribute), false)) return value;
            var result = Create(type);
            CopyFields(value, result, map, depth + 1);
            return result;
        }

        // As the engine's serializer leaves them on a new component or asset: no null string, array, list or plain serializable object.
        internal static void FillDefaults(object target, int depth)
        {
            for (var type = target.GetType(); type != null && type.Assembly != engine; type = type.BaseType)
                foreach (var f in type.GetFields(Fields))
                {
                    if (!Serialized(f) || f.GetValue(target) != null) continue;
                    var t = f.FieldType;
                    if (t == typeof(string)) f.SetValue(target, "");
                    else if (t.IsArray) f.SetValue(target, Array.CreateInstance(t.GetElementType(), 0));
                    else if (typeof(Object).IsAssignableFrom(t) || t.IsValueType || depth >= 7) continue;
                    else
                    {
                        var value = Create(t);
                        FillDefaults(value, depth + 1);
                        f.SetValue(target, value);
                    }
                }
        }
    }
}
