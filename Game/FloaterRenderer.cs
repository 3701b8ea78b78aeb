using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the floaters (names and score pop-ups) at their targets: the world offset is added to the
/// target's position, then the screen offset is added in pixels through the main camera.
/// </summary>
public class FloaterRenderer : MonoBehaviour
{
    static FloaterRenderer instance;

    List<Floater> floaters = new List<Floater>();

    public static T AddFloater<T>(T prefab, Transform target, Vector3 worldOffset, Vector2 screenOffset) where T : Floater
    {
        if (instance == null)
        {
            instance = new GameObject("FloaterRenderer").AddComponent<FloaterRenderer>();
        }

        T floater = Instantiate(prefab, instance.transform);
        floater.target = target;
        floater.worldOffset = worldOffset;
        floater.screenOffset = screenOffset;
        instance.floaters.Add(floater);
        Place(floater);
        return floater;
    }

    public static void RemoveFloater(Floater floater)
    {
        if (floater == null)
        {
            return;
        }

        instance.floaters.Remove(floater);
        Destroy(floater.gameObject);
    }

    static void Place(Floater floater)
    {
        var position = floater.target.position + floater.worldOffset;
        var camera = Camera.main;
        if (camera != null)
        {
            position = camera.ScreenToWorldPoint(camera.WorldToScreenPoint(position) + (Vector3)floater.screenOffset);
        }
        floater.transform.position = position;
    }

    void LateUpdate()
    {
        floaters.RemoveAll(x => x == null || x.target == null);
        foreach (var floater in floaters)
        {
            Place(floater);
        }
    }
}
