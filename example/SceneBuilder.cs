using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// What the scenes and prefabs built in code share: roots built inactive and activated together at
/// the end (so every script finds its fields set in Awake), UI nodes, labels, buttons wired to what
/// a tap does, and the editor's setting of private [SerializeField] fields.
/// </summary>
public static class SceneBuilder
{
    static readonly List<GameObject> roots = new List<GameObject>();

    public static GameObject Root(string name)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        roots.Add(go);
        return go;
    }

    public static void ActivateRoots()
    {
        foreach (var root in roots)
        {
            root.SetActive(true);
        }
        roots.Clear();
    }

    public static GameObject Node(string name, Transform parent)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        return go;
    }

    public static TextMeshProUGUI Label(string name, Transform parent, string text)
    {
        var label = Node(name, parent).AddComponent<TextMeshProUGUI>();
        label.text = text;
        return label;
    }

    public static Button Button(string name, Transform parent, UnityAction onClick)
    {
        return Button(Node(name, parent), onClick);
    }

    public static Button Button(GameObject go, UnityAction onClick)
    {
        var button = go.AddComponent<Button>();
        button.onClick.AddListener(onClick);
        return button;
    }

    public static GameObject UIPrefab(string name)
    {
        var prefab = EngineHost.NewPrefab(name);
        prefab.AddComponent<RectTransform>();
        return prefab;
    }

    public static T Child<T>(GameObject parent, string name) where T : Component
    {
        var child = Node(name, parent.transform);
        var component = child.GetComponent<T>();
        return component != null ? component : child.AddComponent<T>();
    }

    /// <summary>
    /// What the editor does for a private [SerializeField] field.
    /// </summary>
    public static void Set(Object target, string field, object value)
    {
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
    }
}
