using System;
using TMPro;
using UnityEngine;

public static partial class GameData
{
    /// <summary>
    /// The prefabs that Network.Scene creates on every peer: the powerups and their effect.
    /// </summary>
    public static GameObject[] NetworkPrefabs;

    /// <summary>
    /// The short boost a car gets when it captures the crown.
    /// </summary>
    public static GameObject MiniBoost;

    /// <summary>
    /// The crown free in the arena, and the crown a car carries (TagGameMode's tagObject and
    /// tagVehicle); both are network prefabs.
    /// </summary>
    public static GameObject Crown;
    public static GameObject CrownOnVehicle;

    static partial void AddVehiclePrefabs()
    {
        var gravityField = VehiclePrefabs.GravityField();
        var powerup = VehiclePrefabs.Ability("GravityPowerup", gravityField, 0f);
        var ultimate = VehiclePrefabs.Ability("GravityUltimate", gravityField, 8f);
        MiniBoost = EngineHost.NewPrefab("MiniBoost");
        MiniBoost.AddComponent<BoostEffect>();
        Crown = VehiclePrefabs.Crown(null);
        CrownOnVehicle = VehiclePrefabs.Crown(MiniBoost);
        NetworkPrefabs = new[] { powerup.gameObject, gravityField, Crown, CrownOnVehicle };

        foreach (var vehicle in Vehicles)
        {
            vehicle.vehiclePrefab = VehiclePrefabs.Vehicle(vehicle.vehicleName, ultimate);
            vehicle.itemPrefab = VehiclePrefabs.DisplayModel(vehicle.vehicleName);
            foreach (var customization in vehicle.customizations)
            {
                customization.prefab = VehiclePrefabs.BodyMesh(EngineHost.NewPrefab(customization.id));
            }
        }

        Info.powerups = new[] { powerup };
        Info.shieldEffectPrefab = EngineHost.NewPrefab("ShieldEffect");
        Info.playerNameFloaterPrefab = VehiclePrefabs.Floater("PlayerNameFloater");
        Info.playerScoreFloaterPrefab = VehiclePrefabs.Floater("PlayerScoreFloater");
        Info.playerScoreFloaterPrefab.gameObject.AddComponent<ScoreFloater>().scoreText = Info.playerScoreFloaterPrefab.text;
    }
}

/// <summary>
/// Builders of the vehicle prefabs: only the objects, components and references the scripts use;
/// blank art (a mesh is only its bounds).
/// </summary>
public static class VehiclePrefabs
{
    /// <summary>
    /// A new child object of parent with the given components.
    /// </summary>
    public static GameObject Part(GameObject parent, string name, params Type[] components)
    {
        var part = new GameObject(name);
        part.transform.SetParent(parent.transform, false);
        foreach (var type in components)
        {
            part.AddComponent(type);
        }
        return part;
    }

    /// <summary>
    /// Gives the object a renderer whose blank mesh is the size of a car body.
    /// </summary>
    public static GameObject BodyMesh(GameObject part)
    {
        part.AddComponent<MeshRenderer>();
        part.AddComponent<MeshFilter>().sharedMesh = new Mesh { bounds = new Bounds(Vector3.zero, new Vector3(2, 1, 4)) };
        return part;
    }

    /// <summary>
    /// Root: VehicleController, Hero, AttachmentHandler. Body: the rigidbody with its collider,
    /// wheels, centre of mass, NetworkBody and DestroyableObject. Model: the body's synced visual
    /// with the hull, whose Chassis slot holds the default body, and the Hat slot.
    /// </summary>
    public static VehicleController Vehicle(string name, Ability ultimate)
    {
        var root = EngineHost.NewPrefab(name);
        var vehicle = root.AddComponent<VehicleController>();
        root.AddComponent<Hero>().ultimatePrefab = ultimate;
        var attachments = root.AddComponent<AttachmentHandler>();

        var body = Part(root, "Body", typeof(Rigidbody), typeof(BoxCollider), typeof(NetworkBody), typeof(DestroyableObject));
        body.layer = LayerMask.NameToLayer("Vehicle");
        body.GetComponent<BoxCollider>().size = new Vector3(2, 1, 4);
        vehicle.body = body.GetComponent<Rigidbody>();
        vehicle.centerOfMass = Part(body, "CenterOfMass").transform;
        vehicle.centerOfMass.localPosition = new Vector3(0, -0.3f, 0);

        vehicle.wheels = new VehicleController.Wheel[4];
        for (int i = 0; i < vehicle.wheels.Length; i++)
        {
            var wheel = Part(body, "Wheel" + i).transform;
            wheel.localPosition = new Vector3(i % 2 == 0 ? -0.9f : 0.9f, -0.3f, i < 2 ? 1.4f : -1.4f);
            vehicle.wheels[i] = new VehicleController.Wheel { transform = wheel, turn = i < 2 };
        }
        vehicle.wheelMesh = EngineHost.NewPrefab("WheelMesh");
        vehicle.wheelMesh.AddComponent<MeshRenderer>();
        vehicle.wheelMesh.AddComponent<WheelTrail>();
        vehicle.steerSpeedCurve = AnimationCurve.Linear(0, 1, 1, 0.5f);

        var model = Part(root, "Model", typeof(SyncTransform));
        vehicle.bodySyncTransform = model.GetComponent<SyncTransform>();
        vehicle.bodySyncTransform.target = body.transform;
        vehicle.hull = Part(model, "Hull");
        var chassis = Part(vehicle.hull, "Chassis");
        BodyMesh(Part(chassis, "Body"));
        var hat = Part(vehicle.hull, "Hat");
        hat.transform.localPosition = new Vector3(0, 0.5f, 0);
        attachments.slots = new[] { chassis.transform, hat.transform };
        return vehicle;
    }

    /// <summary>
    /// The vehicle as the menus show it: its first child is the body a paint replaces.
    /// </summary>
    public static GameObject DisplayModel(string name)
    {
        var model = EngineHost.NewPrefab(name);
        BodyMesh(Part(model, "Body"));
        return model;
    }

    public static FloaterText Floater(string name)
    {
        var floater = EngineHost.NewPrefab(name).AddComponent<FloaterText>();
        floater.text = floater.gameObject.AddComponent<TextMeshPro>();
        return floater;
    }

    /// <summary>
    /// Without a boost: the free crown, a trigger with its own kinematic body. With one: the crown
    /// a car carries, which boosts and shields the car that captures it.
    /// </summary>
    public static GameObject Crown(GameObject boost)
    {
        var crown = EngineHost.NewPrefab(boost == null ? "Crown" : "CrownOnVehicle");
        crown.tag = "Tag";
        var tag = crown.AddComponent<VehicleTag>();
        if (boost == null)
        {
            crown.AddComponent<Rigidbody>().isKinematic = true;
            crown.AddComponent<BoxCollider>().isTrigger = true;
        }
        else
        {
            tag.tagSfx = crown.AddComponent<AudioSource>();
            tag.miniBoostPrefab = boost;
            tag.shieldDuration = 3;
        }
        return crown;
    }

    /// <summary>
    /// The field that the powerups and ultimates start around their car.
    /// </summary>
    public static GameObject GravityField()
    {
        var field = EngineHost.NewPrefab("GravityField").AddComponent<GravityField>();
        field.growDuration = 0.3f;
        field.shrinkDuration = 0.3f;
        field.duration = 3;
        return field.gameObject;
    }

    /// <summary>
    /// An ability whose effect lasts as long as the effect's own duration.
    /// </summary>
    public static Ability Ability(string name, GameObject effect, float cooldown)
    {
        var ability = EngineHost.NewPrefab(name).AddComponent<Ability>();
        ability.icon = new Sprite { name = name };
        ability.effectPrefab = effect;
        ability.effectDuration = effect.GetComponent<GravityField>().duration;
        ability.cooldown = cooldown;
        return ability;
    }
}
