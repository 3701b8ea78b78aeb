using System;
using UnityEngine;

/// <summary>
/// A powerup or ultimate sitting on a vehicle. Trigger starts its effect when ready: the peer that
/// owns the vehicle creates the effect as a network object, so every peer sees it. The cooldown
/// then refills cooldownPhase from 0 to 1.
/// </summary>
public class Ability : NetworkComponent
{
    public Sprite icon;
    public GameObject effectPrefab;
    public float effectDuration;
    public float cooldown;

    [NonSerialized]
    public float cooldownPhase = 1;
    [NonSerialized]
    public bool isEffectStarted;

    private float effectTimer;

    public bool Trigger()
    {
        if (isEffectStarted || cooldownPhase < 1)
        {
            return false;
        }

        var vehicle = GetComponentInParent<VehicleController>();
        if (vehicle.IsLocalPlayer)
        {
            Network.Scene.Instantiate(vehicle.owner, effectPrefab, vehicle.body.position, Quaternion.identity);
        }

        isEffectStarted = true;
        effectTimer = effectDuration;
        cooldownPhase = 0;
        return true;
    }

    void Update()
    {
        if (isEffectStarted)
        {
            effectTimer -= Time.deltaTime;
            if (effectTimer <= 0)
            {
                EndEffect();
            }
        }

        if (cooldownPhase < 1)
        {
            cooldownPhase = cooldown > 0 ? Mathf.Min(cooldownPhase + Time.deltaTime / cooldown, 1) : 1;
        }
    }

    void EndEffect()
    {
        isEffectStarted = false;

        // A powerup is used up once its effect ends; the owner removes it from every peer. The
        // hero's ultimate stays for its next charge.
        if (IsLocalPlayer && GetComponentInParent<Hero>().ultimate != this)
        {
            Network.Scene.DestroyNetworkObject(gameObject);
        }
    }
}
