/*
 * Holds a hero vehicle's two abilities: one swappable powerup created as a network object, and an
 * ultimate instantiated locally from a prefab. SetPowerup replaces the powerup and marks the state
 * dirty. Serialize sends only the powerup's component id, and peers restore the reference from
 * that id in Deserialize.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LiteNetLib;
using LiteNetLib.Utils;
using Finger.Profile;

[RequireComponent(typeof(VehicleController))]
public class Hero : NetworkComponent
{
    [NonSerialized]
    public VehicleController vehicle;

    [NonSerialized]
    public NetworkComponentInstance<Ability> powerup = new NetworkComponentInstance<Ability>();

    public Ability ultimatePrefab;
    [NonSerialized]
    public Ability ultimate;

    public void SetPowerup(Ability powerupPrefab) {
        if (powerup.component != null) {
            // Any current powerup is destroyed on the network before a replacement is created.
            Network.Scene.DestroyNetworkObject(powerup.component.gameObject);
            powerup.component = null;
        }

        if (powerupPrefab) {
            powerup.component = Network.Scene.Instantiate(vehicle.owner, powerupPrefab.gameObject, Vector3.zero, Quaternion.identity, vehicle).GetComponent<Ability>();
        }

        // Marked dirty even when powerupPrefab is null and the slot is only cleared.
        networkBitsDirty = 1;
    }

    void Awake()
    {
        vehicle = GetComponent<VehicleController>();
        // The ultimate is a plain local instance under bodySyncTransform, not a network object.
        if (ultimatePrefab != null)
            ultimate = Instantiate(ultimatePrefab, vehicle.bodySyncTransform.transform);
    }

    public override void Serialize(NetDataWriter writer) {
        base.Serialize(writer);
        writer.Put(powerup.componentId);
    }

    public override void Deserialize(NetDataReader reader, byte sender) {
        base.Deserialize(reader, sender);
        powerup.componentId = reader.GetInt();
    }

    public void UsePowerup() {
        // Ignored while the powerup's effect is already running.
        if (powerup.component != null && !powerup.component.isEffectStarted) {
            if (powerup.component.IsLocalHumanPlayer) {
                Analytics.Instance.LogCustomSingletonEvent("use_powerup");                
            }

            // The slot is cleared only when Trigger reports true; otherwise the powerup stays for
            // another use.
            if(powerup.component.Trigger()) {
                powerup.component = null;
            }
        }
    }

    public void UseUltimate() {
        if (ultimate != null && !ultimate.isEffectStarted) {
            // Analytics are recorded only for a local human owner, not for bots or remote players.
            if (Network.IsLocalHumanPlayer(vehicle.owner)) {
                Analytics.Instance.LogEvent("use_ultimate", new Dictionary<string, object>() { { "vehicle", PlayerProfile.local.SelectedVehicle.Definition.vehicleName } });
            }            
            ultimate.Trigger();
        }
    }
}
