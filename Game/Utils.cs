using UnityEngine;

public static class Utils
{
    /// <summary>
    /// Sets the layer on the object and on every object below it.
    /// </summary>
    public static void SetLayerRecursively(GameObject gameObject, int layer)
    {
        gameObject.layer = layer;

        foreach (Transform child in gameObject.transform)
        {
            SetLayerRecursively(child.gameObject, layer);
        }
    }
}
