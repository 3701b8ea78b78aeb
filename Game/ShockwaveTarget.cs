using UnityEngine;

/// <summary>
/// Base of objects that react to a shockwave from a point in the world.
/// </summary>
public abstract class ShockwaveTarget : MonoBehaviour
{
    public abstract void OnShockwaveHit(Vector3 source);
}
