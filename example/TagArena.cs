using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityStandardAssets.CrossPlatformInput;
using static SceneBuilder;

/// <summary>
/// The tag arena, built in code with the objects, components and references its scripts use, and
/// its buttons wired to what a tap does; blank art. The scene's network components are registered
/// with its NetworkScene as the editor does when they are added. Roots are built inactive and
/// activated in order at the end, the game mode last, so it finds the crown spawns in Awake.
/// </summary>
public static class TagArena
{
    public static void Build()
    {
        var scene = Root("NetworkScene").AddComponent<NetworkScene>();
        var spawns = SpawnPoints(4, 10);

        var crownSpawn = Root("CrownSpawn");
        crownSpawn.tag = "CrownSpawn";
        crownSpawn.transform.position = new Vector3(0, 1, 0);

        var dropZone = Trigger(Root("DropZone"), new Vector3(0, 0, 30), new Vector3(6, 4, 6)).AddComponent<TagDropZone>();
        dropZone.tag = "Target";
        dropZone.zoneName = "Base";
        dropZone.returnCrownEvent = GameData.CrownReturned;
        dropZone.returnSfx = dropZone.gameObject.AddComponent<AudioSource>();
        scene.RegisterComponent(dropZone);

        var powerup = Trigger(VehiclePrefabs.Part(Root("Powerups"), "Powerup"), new Vector3(20, 1, 0), Vector3.one * 2);
        powerup.tag = "Powerup";
        powerup.AddComponent<MeshRenderer>();
        var collectible = powerup.AddComponent<Collectible>();
        collectible.powerups = GameData.Info.powerups;
        collectible.collectEvent = GameData.PowerupCollected;
        collectible.respawnDelay = 10;
        scene.RegisterComponent(collectible);

        // The pit: a car that falls in is destroyed and comes back at the nearest spawn point.
        Trigger(Root("Pit"), new Vector3(0, -10, 0), new Vector3(200, 2, 200)).AddComponent<KillTrigger>().respawns = spawns;

        CameraRig();

        var canvas = Root("Canvas");
        canvas.AddComponent<RectTransform>();
        canvas.AddComponent<Canvas>();
        var hud = Node("HUD", canvas.transform);
        var mode = Root("TagGameMode").AddComponent<TagGameMode>();
        mode.ingameUI = hud;
        mode.messageText = Label("Message", hud.transform, "");
        mode.infoMessageText = Label("Info", hud.transform, "");
        mode.timerText = Label("Timer", hud.transform, "");
        mode.overtimeText = Label("Overtime", hud.transform, "OVERTIME");
        mode.overtimeText.gameObject.SetActive(false);
        mode.pingText = Label("Ping", hud.transform, "");
        mode.networkStatsText = Label("NetworkStats", hud.transform, "");
        mode.networkStatsText.gameObject.SetActive(false);

        // The powerup button: the icon of the held powerup goes beside its frame.
        var action = Button("ActionButton", hud.transform, () => Press("Action"));
        action.gameObject.AddComponent<Image>();
        mode.actionButton = Node("Frame", action.transform);
        mode.powerupIconPrefab = UIPrefab("PowerupIcon").AddComponent<Image>();

        var ultimate = Button("UltimateButton", hud.transform, () => Press("Ultimate"));
        ultimate.gameObject.AddComponent<Image>();
        mode.ultimateButton = ultimate.gameObject;
        mode.ultimateButtonImage = Node("Fill", ultimate.transform).AddComponent<Image>();
        mode.ultimateButtonIcon = Node("Icon", ultimate.transform).AddComponent<Image>();
        mode.ultimateProgressText = Label("Progress", ultimate.transform, "");
        ultimate.gameObject.SetActive(false);

        var joystick = Node("Joystick", hud.transform).AddComponent<FreeJoystick>();
        joystick.stickBase = Node("Base", joystick.transform);
        joystick.stick = Node("Stick", joystick.transform);

        mode.tagIndicator = Node("TagIndicator", hud.transform).AddComponent<TagIndicator>();
        mode.tagIndicator.gameObject.AddComponent<Image>();
        mode.tagIndicator.GetComponent<RectTransform>().sizeDelta = new Vector2(64, 64);

        LevelSwitch(hud.transform);
        Fade(canvas.transform);

        mode.initializerPrefab = InitializerPrefab();
        mode.matchResultScreenPrefab = ResultScreen();
        mode.cameraChanged = ScriptableObject.CreateInstance<ScriptableEvent>();
        mode.mixer = new AudioMixer();
        mode.tagObject = GameData.Crown;
        mode.tagVehicle = GameData.CrownOnVehicle;
        mode.sessionLength = 65;
        mode.maxOvertimeLength = 15;
        mode.joinWindow = 10;
        mode.scoreForCapture = 10;
        mode.scoreForDrop = 50;
        mode.scorePerSecond = 2;
        scene.RegisterComponent(mode);

        ActivateRoots();
    }

    /// <summary>
    /// The spawn points (tag Respawn) on a circle, each facing its centre.
    /// </summary>
    internal static GameObject[] SpawnPoints(int count, float radius)
    {
        var spawns = new GameObject[count];
        for (int i = 0; i < count; i++)
        {
            spawns[i] = Root("SpawnPoint" + i);
            spawns[i].tag = "Respawn";
            var rotation = Quaternion.Euler(0, 360f * i / count, 0);
            spawns[i].transform.position = rotation * new Vector3(0, 0.5f, -radius);
            spawns[i].transform.rotation = rotation;
        }
        return spawns;
    }

    /// <summary>
    /// The main camera under the FollowBody rig that the game mode points at the local car.
    /// </summary>
    internal static void CameraRig()
    {
        var rig = Root("CameraRig");
        rig.AddComponent<FollowBody>();
        var camera = VehiclePrefabs.Part(rig, "MainCamera", typeof(Camera));
        camera.tag = "MainCamera";
        camera.transform.localPosition = new Vector3(0, 15, -15);
        camera.transform.localRotation = Quaternion.Euler(45, 0, 0);
    }

    /// <summary>
    /// The scene switch of the build list, as the menu has it.
    /// </summary>
    internal static void LevelSwitch(Transform parent)
    {
        var level = Node("Level", parent).AddComponent<LevelSwitch>();
        level.text = Node("Label", level.transform).AddComponent<Text>();
        level.scenes = new Scene[0];
        Button(level.gameObject, level.NextLevel);
    }

    static void Fade(Transform canvas)
    {
        var fade = Node("Fade", canvas).AddComponent<UIFadeTransition>();
        fade.image = Node("Image", fade.transform).AddComponent<Image>();
        fade.image.color = Color.black;
    }

    /// <summary>
    /// A tap on a HUD button presses and releases the driver's virtual button.
    /// </summary>
    static void Press(string button)
    {
        CrossPlatformInputManager.SetButtonDown(button);
        CrossPlatformInputManager.SetButtonUp(button);
    }

    /// <summary>
    /// The initializer a game mode starts when the arena is the first scene loaded: the same
    /// managed objects as the menu's.
    /// </summary>
    internal static GameObject InitializerPrefab()
    {
        var prefab = EngineHost.NewPrefab("Initializer");
        prefab.AddComponent<Initializer>().managedObjects = new[] { MenuScene.ManagedObjects() };
        return prefab;
    }

    /// <summary>
    /// The two-page dialog at the end of the match: the results list with its rows, the rewards
    /// list (hidden until its page) and the button that turns the page and then closes it.
    /// </summary>
    static MatchResultScreen ResultScreen()
    {
        var go = UIPrefab("MatchResultScreen");
        var screen = go.AddComponent<MatchResultScreen>();
        Set(screen, "title", Child<TextMeshProUGUI>(go, "Title"));
        Set(screen, "resultList", Child<RectTransform>(go, "Results"));
        var rewards = Child<RectTransform>(go, "Rewards");
        rewards.gameObject.SetActive(false);
        Set(screen, "rewardList", rewards);
        Set(screen, "itemPrefab", ResultRow());
        screen.matchCompletedEvent = GameData.MatchCompleted;
        screen.matchWonEvent = GameData.MatchWon;
        screen.stampSfx = go.AddComponent<AudioSource>();
        Child<Button>(go, "Next").onClick.AddListener(screen.NextButtonClicked);
        return screen;
    }

    static MatchResultItem ResultRow()
    {
        var go = UIPrefab("MatchResultItem");
        var row = go.AddComponent<MatchResultItem>();
        var model = Child<RectTransform>(go, "Model");
        model.sizeDelta = new Vector2(200, 100);
        Set(row, "meshRoot", model.gameObject.AddComponent<ChildMeshFitter>());
        Set(row, "animationSfx", go.AddComponent<AudioSource>());
        Set(row, "borderImage", go.AddComponent<Image>());
        Set(row, "avatarImage", Child<Image>(go, "Avatar"));
        Set(row, "placementText", Child<TextMeshProUGUI>(go, "Placement"));
        Set(row, "nameText", Child<TextMeshProUGUI>(go, "Name"));
        Set(row, "scoreText", Child<TextMeshProUGUI>(go, "Score"));
        return row;
    }

    /// <summary>
    /// Makes the object a trigger box of the given size at the given position.
    /// </summary>
    internal static GameObject Trigger(GameObject go, Vector3 position, Vector3 size)
    {
        go.transform.position = position;
        var box = go.AddComponent<BoxCollider>();
        box.isTrigger = true;
        box.size = size;
        return go;
    }
}
