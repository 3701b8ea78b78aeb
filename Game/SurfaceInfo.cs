/*
 * Holds per-surface settings for trails, spray particles and friction, including a friction
 * multiplier modifier and an immunity time; it has no behaviour of its own.
 */
using UnityEngine;

public class SurfaceInfo : MonoBehaviour
{
    [Header("Trail")]
    public bool leaveTrail;
    public GameObject trailPrefab;
    [Header("Spray")]
    public ParticleSystem sparyParticlePrefab;
    [Header("Friction")]
    public float trailEndDelay;
    public bool useFrictionMultiplier;
    public FloatStatMultiplier frictionMultiplier;
    public float frictionImmunityTime;

    public NetworkComponent networkComponent;
}
