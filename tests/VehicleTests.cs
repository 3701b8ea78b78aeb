using System.Linq;
using System.Reflection;
using LiteNetLib.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityStandardAssets.CrossPlatformInput;
using Xunit;

/// <summary>
/// Vehicles in a tag arena: the network in Local mode (this machine is player 1), the game mode
/// with the HUD parts it updates, and cars spawned through the game's own player prefab.
/// </summary>
public class VehicleTests : TestWorld
{
    /// <summary>
    /// The game mode under test, kept so tests can spawn the crown and add scores.
    /// </summary>
    readonly TagGameMode mode;

    public VehicleTests()
    {
        new GameObject("NetworkScene").AddComponent<NetworkScene>();
        // Created inactive so mode and gamePrefabs are set before the component's Awake and
        // OnEnable run on SetActive(true).
        var network = Inactive<Network>("Network");
        network.mode = Network.NetworkMode.Local;
        network.gamePrefabs = GameData.NetworkPrefabs;
        network.gameObject.SetActive(true);
        // The scene needs an object tagged Respawn.
        new GameObject("SpawnPoint").tag = "Respawn";

        // The fade is built inactive for the same reason: its image must exist before it wakes.
        // The fade-out test later reaches it through UIFadeTransition.Instance.
        var fade = Inactive<UIFadeTransition>("Fade");
        fade.image = new GameObject("FadeImage").AddComponent<Image>();
        fade.gameObject.SetActive(true);

        // The game mode gets every HUD field before activation: texts, the action and ultimate
        // buttons, the icon prefab, the crown prefabs and 10 points per capture.
        mode = Inactive<TagGameMode>("TagGameMode");
        mode.initializerPrefab = EngineHost.NewPrefab("Initializer");
        mode.initializerPrefab.AddComponent<Initializer>();
        mode.cameraChanged = ScriptableObject.CreateInstance<ScriptableEvent>();
        mode.mixer = new AudioMixer();
        mode.messageText = Hud<TextMeshProUGUI>("Message");
        mode.infoMessageText = Hud<TextMeshProUGUI>("Info");
        mode.timerText = Hud<TextMeshProUGUI>("Timer");
        mode.actionButton = new GameObject("Action");
        mode.actionButton.transform.SetParent(Hud<Image>("ActionButton").transform);
        mode.powerupIconPrefab = EngineHost.NewPrefab("Icon").AddComponent<Image>();
        mode.ultimateButton = Hud<Image>("UltimateButton").gameObject;
        // The ultimate button starts hidden.
        mode.ultimateButton.SetActive(false);
        mode.ultimateButtonImage = Hud<Image>("UltimateFill");
        mode.ultimateButtonIcon = Hud<Image>("UltimateIcon");
        mode.ultimateProgressText = Hud<TextMeshProUGUI>("UltimateProgress");
        mode.tagObject = GameData.Crown;
        mode.tagVehicle = GameData.CrownOnVehicle;
        mode.scoreForCapture = 10;
        mode.gameObject.SetActive(true);
        // One frame lets the scene's start-up code run before any test body.
        Run(0.1f);
    }

    /// <summary>
    /// Returns the component on a deactivated object. The caller sets its fields and then activates
    /// it, which is when Awake runs.
    /// </summary>
    static T Inactive<T>(string name) where T : Component
    {
        var go = new GameObject(name);
        go.SetActive(false);
        return go.AddComponent<T>();
    }

    /// <summary>
    /// HUD elements need no setup before waking, so they are created active.
    /// </summary>
    static T Hud<T>(string name) where T : Component
    {
        return new GameObject(name).AddComponent<T>();
    }

    /// <summary>
    /// A player's car as every peer creates it: the player prefab of the game mode, built from the
    /// player's match info.
    /// </summary>
    static VehicleController SpawnCar(byte playerId, MatchPlayerInfo.ControllerType controller = MatchPlayerInfo.ControllerType.Player, string paint = "")
    {
        // The match info the prefab is built from: vehicle is the first vehicle's id, paint is a
        // customization id or "", and a player controls its own car.
        var player = new MatchPlayerInfo
        {
            playerId = playerId,
            name = "Player" + playerId,
            avatar = "",
            vehicle = GameData.Vehicles[0].id,
            vehicleCustomization = paint,
            controller = controller,
            controllerPlayerId = playerId
        };
        // The owner id passed in decides which peer owns the car. In Local mode player 1 is this
        // machine, so SpawnCar(2) makes a copy owned by another peer, which several tests rely on.
        var car = Network.Scene.Instantiate(playerId, Network.PlayerPrefabId, Vector3.zero, Quaternion.identity, null, 0, null, player.Serialize);
        // One frame lets the new car finish its set-up before the test uses it.
        Run(0.1f);
        return car.GetComponent<VehicleController>();
    }

    /// <summary>
    /// A box collider marked as a trigger. Tests deliver its contacts by hand through
    /// EngineHost.Contact.
    /// </summary>
    static Collider Trigger(string name)
    {
        var trigger = new GameObject(name).AddComponent<BoxCollider>();
        trigger.isTrigger = true;
        return trigger;
    }

    static Collider BodyCollider(VehicleController car)
    {
        // Contacts are tested against the collider on the car's body.
        return car.body.GetComponent<Collider>();
    }

    [Fact]
    public void PowerupIsCollectedUsedOnceAndTheUltimateRecharges()
    {
        var car = SpawnCar(1);
        var hero = car.GetComponent<Hero>();
        var pickup = Trigger("Powerup");
        pickup.gameObject.AddComponent<MeshRenderer>();
        var collectible = pickup.gameObject.AddComponent<Collectible>();
        Run(0.1f);
        // Initialize runs after a frame, once the collectible has started.
        collectible.Initialize(1);

        // Touching the body collects the powerup: the powerup is parented to the car, registered
        // in the network scene under its id, and the pickup's renderer is hidden.
        EngineHost.Contact(pickup, BodyCollider(car), ContactPhase.Enter);

        var powerup = hero.powerup.component;
        Assert.NotNull(powerup);
        Assert.Same(car.transform, powerup.transform.parent);
        Assert.Same(powerup, Network.Scene.GetNetworkComponentById(powerup.id));
        Assert.False(pickup.GetComponent<Renderer>().enabled);
        var writer = new NetDataWriter();
        // Hero's serialized state starts with the powerup's network id as an int.
        hero.Serialize(writer);
        Assert.Equal(powerup.id, new NetDataReader(writer).GetInt());

        // The second call adds nothing: exactly one GravityField exists afterwards, parented to
        // the car's Model, and the powerup slot is empty.
        hero.UsePowerup();
        hero.UsePowerup();
        Run(0.1f);

        var field = Assert.Single(Object.FindObjectsOfType<GravityField>());
        Assert.Same(field, Network.Scene.GetNetworkComponentById(field.id));
        Assert.Same(car.transform.Find("Model"), field.transform.parent);
        Assert.Null(hero.powerup.component);

        // cooldownPhase runs from 0 to 1 over about 8 s: after 4 s it is about 0.5, and after 8.1
        // s it is 1. By then the used powerup has been destroyed and the field is gone.
        hero.UseUltimate();
        Assert.Equal(0, hero.ultimate.cooldownPhase);
        Run(4f);
        Assert.InRange(hero.ultimate.cooldownPhase, 0.45f, 0.55f);
        Assert.True(powerup == null);
        Run(4.1f);
        Assert.Equal(1, hero.ultimate.cooldownPhase);
        Assert.Empty(Object.FindObjectsOfType<GravityField>());
    }

    [Fact]
    public void DriverInputSteersTheCarAndTheOtherPeersCopyAlike()
    {
        var car = SpawnCar(1);
        // Player 2's car receives player 1's serialized input below.
        var copy = SpawnCar(2);
        var joystick = Inactive<FreeJoystick>("Joystick");
        joystick.stickBase = new GameObject("Base");
        joystick.stick = new GameObject("Stick");
        joystick.stick.transform.SetParent(joystick.transform);
        joystick.gameObject.SetActive(true);
        car.GetComponent<Hero>().SetPowerup(GameInfo.Instance.powerups[0]);

        // Pressing at (100,100) and dragging 60 px left to (40,100) gives full left steer, -1, and
        // full throttle, 1.
        joystick.OnPointerDown(new PointerEventData(null) { position = new Vector2(100, 100) });
        joystick.OnDrag(new PointerEventData(null) { position = new Vector2(40, 100) });
        Run(0.1f);
        // A second finger that presses and lifts on the joystick leaves the first one steering.
        joystick.OnPointerDown(new PointerEventData(null) { pointerId = 1, position = new Vector2(300, 100) });
        joystick.OnPointerUp(new PointerEventData(null) { pointerId = 1, position = new Vector2(300, 100) });
        Run(0.1f);

        Assert.Equal(-1, car.steer);
        Assert.Equal(1, car.throttle);
        var writer = new NetDataWriter();
        // Player 1's controller state is written, then read into the copy with 1 as the second
        // argument. After a frame the copy has the same steer and throttle.
        car.GetComponent<PlayerVehicleController>().Serialize(writer);
        copy.GetComponent<PlayerVehicleController>().Deserialize(new NetDataReader(writer), 1);
        Run(0.1f);
        Assert.Equal(-1, copy.steer);
        Assert.Equal(1, copy.throttle);

        // Holding Action for 0.2 s uses the powerup given above: one GravityField appears and the
        // slot empties.
        CrossPlatformInputManager.SetButtonDown("Action");
        Run(0.2f);
        CrossPlatformInputManager.SetButtonUp("Action");
        Assert.Single(Object.FindObjectsOfType<GravityField>());
        Assert.Null(car.GetComponent<Hero>().powerup.component);
    }

    [Fact]
    public void CapturedCrownSitsInTheHatSlotAndShieldsAndBoostsTheCarForATime()
    {
        var car = SpawnCar(1);
        // Spawns the crown at the origin. Touching its collider with the car's body captures it.
        mode.SpawnTagObject(Vector3.zero, false);
        Run(0.1f);

        EngineHost.Contact(Object.FindObjectOfType<VehicleTag>().GetComponent<Collider>(), BodyCollider(car), ContactPhase.Enter);
        Run(0.1f);

        var crown = Assert.Single(Object.FindObjectsOfType<VehicleTag>());
        // The crown hangs in the car's slot named Hat, and the car gets a shield with its
        // ShieldEffect instance.
        Assert.Equal("Hat", crown.transform.parent.name);
        Assert.Same(car, crown.vehicle);
        Assert.True(car.HasShieldEffect());
        Assert.NotNull(car.bodySyncTransform.transform.Find("ShieldEffect(Clone)"));
        // Boosted top speed is 28 * 0.7 * 2 = 39.2. Half a second later it is back to 28 * 0.7 =
        // 19.6 and no BoostEffect remains.
        Assert.Equal(28 * 0.7f * 2, car.maxSpeed.value, 3);

        Run(0.5f);
        Assert.Equal(28 * 0.7f, car.maxSpeed.value, 3);
        Assert.Null(car.GetComponentInChildren<BoostEffect>());
        // About 3.3 s after capture the shield and its effect are gone.
        Run(2.7f);
        Assert.False(car.HasShieldEffect());
        Assert.Null(car.bodySyncTransform.transform.Find("ShieldEffect(Clone)"));
    }

    [Fact]
    public void DamageToZeroDestroysThePlayerWhoRespawns()
    {
        var car = SpawnCar(1);
        var saw = Trigger("Saw");
        var source = saw.gameObject.AddComponent<CollisionEventSource>();
        // A damage dealer that listens to the saw's CollisionEventSource, set up before it wakes:
        // 60 per hit.
        var damage = Inactive<DealCollisionDamage>("SawBlade");
        damage.collisionEventSource = source;
        damage.impactDamage = 60;
        damage.gameObject.SetActive(true);
        Run(0.1f);

        EngineHost.Contact(saw, BodyCollider(car), ContactPhase.Enter);
        // Health starts at 100, so one hit leaves 100 - 60 = 40. The second hit takes it to 0 or
        // below, which destroys the car and empties player slot 1.
        Assert.Equal(40, car.body.GetComponent<DestroyableObject>().health);
        EngineHost.Contact(saw, BodyCollider(car), ContactPhase.Enter);
        Run(0.1f);

        Assert.True(car == null);
        Assert.Null(Network.Scene.Players[1]);
        // Within 2 s player 1 respawns as a new car at full health, 100.
        Run(2f);
        var respawned = Network.Scene.Players[1].GetComponent<VehicleController>();
        Assert.Equal(100, respawned.body.GetComponent<DestroyableObject>().health);
    }

    [Fact]
    public void BotBehavioursComeByWeightAndHoldThePriorityTargetForTheirTime()
    {
        var bot = SpawnCar(9, MatchPlayerInfo.ControllerType.Bot);
        var ai = bot.GetComponent<VehicleAI>();
        ai.wanderTargets = new[] { new GameObject("Wander") };
        ai.powerupTargets = new[] { new GameObject("Powerup") };
        ai.personality = GameData.Personality;
        // 3000 picks fall inside ranges around 2000 and 1000, so Wander comes about twice as often
        // as Powerup.
        var picks = Enumerable.Range(0, 3000).Select(i => GameData.Personality.GetBehaviour(ai, bot)).ToList();
        Assert.InRange(picks.Count(b => b.name == "Wander"), 1800, 2200);
        Assert.InRange(picks.Count(b => b.name == "Powerup"), 800, 1200);

        // VehicleAI.Update runs the behaviours only after its ground ray hits, which the stand-in's
        // physics never reports; the same step is run here frame by frame.
        var update = typeof(VehicleAI).GetMethod("UpdateBehaviour", BindingFlags.Instance | BindingFlags.NonPublic);
        update.Invoke(ai, null);
        // The behaviour chosen decides which list supplies the target: the one wander object or
        // the one powerup object.
        var target = ai.currentBehaviour.targets == AI.Behaviour.TargetList.Wander ? ai.wanderTargets[0] : ai.powerupTargets[0];
        Assert.Same(target, ai.priorityTarget.gameObject);
        // The target must hold on every frame until less than 0.1 s of the behaviour's duration is
        // left.
        while (ai.currentBehaviourDuration + 0.1f < ai.currentBehaviour.duration)
        {
            EngineHost.Frame(0.1f);
            update.Invoke(ai, null);
            Assert.Same(target, ai.priorityTarget.gameObject);
        }
        // A further 0.2 s passes the duration, so the behaviour ends and the priority target is
        // cleared.
        EngineHost.Frame(0.2f);
        update.Invoke(ai, null);
        Assert.Null(ai.currentBehaviour);
        Assert.False(ai.priorityTarget.IsSet());
    }

    [Fact]
    public void NameFloaterFollowsTheCarAndGoesWithIt()
    {
        // WorldToScreenPoint below uses this camera, tagged MainCamera, which looks at the car
        // from 30 units back.
        var camera = new GameObject("Camera").AddComponent<Camera>();
        camera.tag = "MainCamera";
        camera.transform.position = new Vector3(0, 5, -30);
        var car = SpawnCar(1);
        // Each car gets a name floater showing its player name. "Player1" picks out this car's
        // floater.
        var floater = Object.FindObjectsOfType<FloaterText>().Single(f => f.text.text == "Player1");

        car.body.position = new Vector3(10, 0, 20);
        Run(0.1f);

        // After the car moves, the floater must sit 48 px on screen above a point 2.5 units over
        // the hull, within 0.01.
        var above = car.hull.transform.position + 2.5f * Vector3.up;
        var offset = camera.WorldToScreenPoint(floater.transform.position) - camera.WorldToScreenPoint(above);
        Assert.True((offset - new Vector3(0, 48, 0)).magnitude < 0.01f);
        // Destroying the car through the network scene removes its floater within 0.2 s.
        Network.Scene.DestroyNetworkObject(car.gameObject);
        Run(0.2f);
        Assert.True(floater == null);
    }

    [Fact]
    public void AbilityTriggersOnlyWhenReadyAndOnlyTheOwnerCreatesTheEffect()
    {
        // On a copy, the first Trigger succeeds and the next one fails. After 3.1 s the effect has
        // still not started and no GravityField was created, because only the owner creates it.
        var copy = SpawnCar(2);
        var ultimate = copy.GetComponent<Hero>().ultimate;

        Assert.True(ultimate.Trigger());
        Assert.False(ultimate.Trigger());
        Run(3.1f);
        Assert.False(ultimate.isEffectStarted);
        Assert.False(ultimate.Trigger());

        Assert.Empty(Object.FindObjectsOfType<GravityField>());
        Assert.True(ultimate != null);
    }

    [Fact]
    public void PaintedCarSpawnsWithItsPaintInTheChassisSlot()
    {
        // Spawns with the first customization's id as paint: a paint01 instance becomes the only
        // child of the hull's Chassis slot.
        var car = SpawnCar(1, MatchPlayerInfo.ControllerType.Player, GameData.Vehicles[0].customizations[0].id);

        var chassis = car.hull.transform.Find("Chassis");
        var body = Assert.Single(chassis.Cast<Transform>());
        Assert.Equal("paint01(Clone)", body.name);
        // The car has no Roof slot, so attaching to it returns false.
        Assert.False(car.GetComponent<AttachmentHandler>().AttachObjectToSlot(new GameObject("Spoiler"), "Roof"));
    }

    [Fact]
    public void CrownStaysWithAShieldedHolderAndAStunnedCarCannotTakeIt()
    {
        var holder = SpawnCar(1);
        var other = SpawnCar(2);
        mode.SpawnTagObject(Vector3.zero, false);
        Run(0.1f);
        // The holder captures the crown and gains its shield. A hit from the other car right away
        // leaves the crown in place.
        EngineHost.Contact(Object.FindObjectOfType<VehicleTag>().GetComponent<Collider>(), BodyCollider(holder), ContactPhase.Enter);
        Run(0.1f);

        EngineHost.Contact(BodyCollider(other), BodyCollider(holder), ContactPhase.Enter);
        Run(0.1f);
        Assert.Same(holder, Object.FindObjectOfType<VehicleTag>().vehicle);

        // After 3 s the shield has ended, but a StunEffect on the other car's body still stops it
        // taking the crown.
        Run(3f);
        var stun = other.body.gameObject.AddComponent<StunEffect>();
        EngineHost.Contact(BodyCollider(other), BodyCollider(holder), ContactPhase.Enter);
        Run(0.1f);
        Assert.Same(holder, Object.FindObjectOfType<VehicleTag>().vehicle);

        // Once the stun is removed, the same contact hands the crown to the other car.
        Object.Destroy(stun);
        Run(0.1f);
        EngineHost.Contact(BodyCollider(other), BodyCollider(holder), ContactPhase.Enter);
        Run(0.2f);
        Assert.Same(other, Object.FindObjectOfType<VehicleTag>().vehicle);
    }

    [Fact]
    public void OnlyTheOwnerDestroysADamagedCar()
    {
        var copy = SpawnCar(2);

        // 150 damage exceeds a car's health. On a copy the car still fills player slot 2
        // afterwards.
        copy.body.GetComponent<DestroyableObject>().TakeDamage(150);
        Run(0.1f);

        Assert.Same(copy.gameObject, Network.Scene.Players[2]);
    }

    [Fact]
    public void BehaviourWithoutTargetsClearsThePriorityTarget()
    {
        var bot = SpawnCar(9, MatchPlayerInfo.ControllerType.Bot);
        var ai = bot.GetComponent<VehicleAI>();
        ai.priorityTarget.Set(new GameObject("Old"));
        // The second behaviour in the personality has no targets. Starting it clears a target set
        // earlier.
        var behaviour = GameData.Personality.behaviours[1].behaviour;

        behaviour.OnStart(ai, bot);

        Assert.False(ai.priorityTarget.IsSet());
    }

    [Fact]
    public void WheelKeepsTheTrailOfItsSurfaceAndSwitchesItOnAnotherSurface()
    {
        var trail = SpawnCar(1).wheels[0].trail;
        trail.trailPrefab = EngineHost.NewPrefab("Skid");
        var mud = new GameObject("Mud").AddComponent<SurfaceInfo>();
        mud.trailPrefab = EngineHost.NewPrefab("MudTrail");
        var road = new GameObject("Road").AddComponent<SurfaceInfo>();

        // Starting the same surface twice keeps the first mud trail attached.
        trail.StartTrail(mud);
        var mudTrail = trail.transform.Find("MudTrail(Clone)");
        trail.StartTrail(mud);
        Assert.Same(trail.transform, mudTrail.parent);
        // Road has no trail prefab of its own, so the wheel detaches the mud trail and uses its
        // own Skid prefab.
        trail.StartTrail(road);
        Assert.Null(mudTrail.parent);
        Assert.NotNull(trail.transform.Find("Skid(Clone)"));
    }

    [Fact]
    public void GhostPhaseStartedAgainStillEndsOnTheCarsOwnLayer()
    {
        // The car is built inactive so the body, on the Vehicle layer, and the empty ignore list
        // exist before SpawnHandler wakes.
        var car = new GameObject("Car");
        car.SetActive(false);
        var body = new GameObject("Body");
        body.transform.SetParent(car.transform);
        body.AddComponent<BoxCollider>();
        body.layer = LayerMask.NameToLayer("Vehicle");
        var spawn = car.AddComponent<SpawnHandler>();
        spawn.ignoreLayers = new string[0];
        car.SetActive(true);
        // One second after spawning, the body is on the PhasingVehicle layer.
        Run(1f);
        Assert.Equal(LayerMask.NameToLayer("PhasingVehicle"), body.layer);

        // Starting a one-second ghost phase while already phasing still returns the body to
        // Vehicle after 2.1 s.
        spawn.BeginGhost(1);
        Run(2.1f);
        Assert.Equal(LayerMask.NameToLayer("Vehicle"), body.layer);
    }

    [Fact]
    public void FadeOutDuringTheFadeInCoversTheScreen()
    {
        var image = UIFadeTransition.Instance.image;

        // The fade-in started by the constructor is still running. Fading out over it leaves the
        // image active and fully opaque, with alpha 1, after 0.5 s.
        UIFadeTransition.Instance.TransitionOut();
        Run(0.5f);

        Assert.True(image.gameObject.activeSelf);
        Assert.Equal(1, image.color.a);
    }

    [Fact]
    public void OnlyTheLocalHumanGetsAScoreFloaterShowingItsGains()
    {
        SpawnCar(1);
        SpawnCar(2);

        // Two cars give three floaters: a name floater for each car and one score floater for the
        // local human.
        Assert.Equal(3, Object.FindObjectsOfType<FloaterText>().Length);
        // Player 2's 5 points don't show; the score floater shows only player 1's gain, "+10".
        mode.AddScore(1, 10);
        mode.AddScore(2, 5);
        Assert.Equal("+10", Object.FindObjectOfType<ScoreFloater>().scoreText.text);
    }
}
