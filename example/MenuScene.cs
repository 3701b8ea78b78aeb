/*
 * Builds the menu scene in code: each view component is added, its child parts are made and
 * assigned to its fields, and its buttons are wired to the view's methods or to lambdas. The
 * prefabs come from GameData's static fields and the managed objects from ManagedObjects, so
 * GameData.Register and FootballArena.AddPrefabs must run before Build. Several views share
 * objects: one reward view serves both the menu manager and the quest screen, and one
 * ProgressChecks serves both the Challenges button and the quest screen. ManagedObjects builds its
 * prefab once and caches it, configured from Program's settings and GameData.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static SceneBuilder;

/// <summary>
/// The menu scene (build index 0), built in code with the objects, components and references its
/// scripts use, and its buttons wired to what a tap does, as the scene's inspector would. Each
/// root is built inactive and activated at the end, so every script finds its fields set in Awake.
/// </summary>
public static class MenuScene
{
    /// <summary>
    /// Cached by ManagedObjects; nothing shown resets it, so it lives for the whole run.
    /// </summary>
    static GameObject managedObjects;

    public static void Build()
    {
        // The array holds the one cached prefab, so every rebuild of the menu hands its new
        // Initializer the same object.
        Root("Initializer").AddComponent<Initializer>().managedObjects = new[] { ManagedObjects() };
        Root("GameInit").AddComponent<GameInit>();

        var menu = Root("MainMenu").transform;
        var menuManager = menu.gameObject.AddComponent<MenuManager>();
        menuManager.infoText = Label("Info", menu, "");

        // The reward window is shared: the menu manager and the quest screen both get this
        // RewardView.
        var rewardView = Node("Rewards", menu).AddComponent<RewardView>();
        rewardView.root = Node("Window", rewardView.transform);
        rewardView.rewardList = Node("List", rewardView.root.transform).transform;
        Button("Close", rewardView.root.transform, rewardView.Close);
        // Only the window is hidden; the view component itself stays on an active object.
        rewardView.root.SetActive(false);
        menuManager.rewardView = rewardView;

        var hidden = Node("Logo", menu).AddComponent<HiddenDebugButton>();
        Button(hidden.gameObject, hidden.OnClick);

        // The profile: avatar and name; a tap opens the customization popup.
        var avatarView = Node("Profile", menu).AddComponent<AvatarView>();
        avatarView.avatarImage = Node("Avatar", avatarView.transform).AddComponent<Image>();
        avatarView.nameLabel = Label("Name", avatarView.transform, "");
        var customization = Node("Customization", menu).AddComponent<CustomizationView>();
        // Tapping the profile calls customization.Open; the popup's Close handler below hides the
        // popup and runs avatarView.Start again by hand.
        Button(avatarView.gameObject, customization.Open);
        customization.popup = Node("Popup", customization.transform);
        var nameField = Node("Name", customization.popup.transform).AddComponent<TMP_InputField>();
        nameField.gameObject.AddComponent<PlayerNameText>();
        customization.playerName = nameField;
        customization.contentTransform = Node("Avatars", customization.popup.transform).GetComponent<RectTransform>();
        customization.contentTransform.sizeDelta = new Vector2(400, 0);
        customization.buttonPrefab = GameData.AvatarButtonPrefab;
        // Copying popup to a local makes the lambda capture this GameObject, rather than reading
        // customization.popup when the button is clicked.
        var popup = customization.popup;
        Button("Close", popup.transform, () =>
        {
            popup.SetActive(false);
            avatarView.Start();
        });

        // Each InventoryHook label is keyed by an item id, "coin" or "fame" from GameData.
        Label("Coins", menu, "").gameObject.AddComponent<InventoryHook>().id = GameData.Coin.id;
        Label("Fame", menu, "").gameObject.AddComponent<InventoryHook>().id = GameData.Fame.id;

        // The connection status popup.
        var connecting = Node("Connection", menu).AddComponent<ConnectingPopup>();
        connecting.background = Node("Background", connecting.transform).AddComponent<Image>();
        connecting.background.material = new Material((Shader)null);
        connecting.root = Node("Window", connecting.transform);
        connecting.title = Label("Title", connecting.root.transform, "Server");
        connecting.message = Label("Message", connecting.root.transform, "");
        connecting.spinner = Node("Spinner", connecting.root.transform);
        connecting.spinner.AddComponent<Image>().material = new Material((Shader)null);
        connecting.goToStoreButton = Button("Store", connecting.root.transform, connecting.GoToStoreClicked).gameObject;

        // The garage: the vehicle list is made before its carousel, so it fills the carousel first.
        var garage = Node("Garage", menu).AddComponent<VehicleList>();
        garage.carousel = Node("Carousel", garage.transform).AddComponent<ComplexCarousel>();
        // The same Models node is both the mesh fitter, sized 300 by 200, and the carousel's
        // content transform.
        garage.meshFitter = Node("Models", garage.carousel.transform).AddComponent<ChildMeshFitter>();
        garage.meshFitter.GetComponent<RectTransform>().sizeDelta = new Vector2(300, 200);
        garage.carousel.content = garage.meshFitter.transform;
        garage.vehicleIcon = Node("Icon", garage.transform).AddComponent<Image>();
        garage.vehicleName = Label("Name", garage.transform, "");
        Button("Left", garage.transform, garage.carousel.RotateLeft);
        Button("Right", garage.transform, garage.carousel.RotateRight);

        // The challenges: a button with the ready marker, and the screen it opens.
        var quests = Node("ChallengesView", menu).AddComponent<QuestScreen>();
        // The Challenges button's object also carries ProgressChecks, with the "!" label as its
        // marker; the quest screen gets the same checks object.
        var checks = Button("Challenges", menu, () => quests.Draw()).gameObject.AddComponent<ProgressChecks>();
        checks.marker = Label("Ready", checks.transform, "!").gameObject;
        quests.rewardView = rewardView;
        quests.checks = checks;
        quests.root = Node("Window", quests.transform);
        // scrollView and root are one node sized 600 by 900, with List as the content transform.
        quests.scrollView = quests.root.GetComponent<RectTransform>();
        quests.scrollView.sizeDelta = new Vector2(600, 900);
        quests.content = Node("List", quests.root.transform).GetComponent<RectTransform>();
        quests.questViewPrefab = GameData.QuestViewPrefab;
        quests.collectQuestLabel = Label("Timer", quests.root.transform, "");
        Button("Close", quests.root.transform, quests.Close);

        // The battle pass: a button and the view it opens.
        var pass = Node("BattlePassView", menu).AddComponent<BattlePassView>();
        Button("BattlePass", menu, () => pass.Open());
        pass.root = Node("Window", pass.transform);
        // The ScrollRect sits on the window itself; scrollCurve runs straight from (0, 0) to (1,
        // 1).
        pass.scrollRect = pass.root.AddComponent<ScrollRect>();
        pass.contentTransform = Node("Levels", pass.root.transform).GetComponent<RectTransform>();
        pass.progressionPathTransform = Node("Path", pass.root.transform).GetComponent<RectTransform>();
        // The XP meter image is a child of the progression path, not of the window.
        pass.xpMeterImage = Node("XpMeter", pass.progressionPathTransform).AddComponent<Image>();
        pass.scrollCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
        pass.battlePassLevelViewPrefab = GameData.BattlePassLevelViewPrefab;
        Button("Close", pass.root.transform, pass.Close);

        var controls = Node("Controls", menu).AddComponent<ControlSwitch>();
        controls.text = Node("Label", controls.transform).AddComponent<Text>();
        controls.vstick = Node("Stick", controls.transform);
        controls.vstick.AddComponent<Image>();
        Button(controls.gameObject, controls.NextControlScheme);

        var level = Node("Level", menu).AddComponent<LevelSwitch>();
        level.text = Node("Label", level.transform).AddComponent<Text>();
        // The menu's level switch is given an empty scenes array.
        level.scenes = new Scene[0];
        Button(level.gameObject, level.NextLevel);

        // The level loader lives on the managed objects, made when the scene wakes.
        Button("Play", menu, () => Object.FindObjectOfType<LevelLoader>().Load());

        // The debug panel.
        var debug = Node("Debug", menu).AddComponent<DebugSettings>();
        // Each debug button calls one DebugSettings method; AddXP goes through a lambda to pass
        // its fixed amount of 100.
        Button("ResetProfile", debug.transform, debug.ResetProfile);
        Button("SaveProfile", debug.transform, debug.SaveProfile);
        Button("UnlockAvatars", debug.transform, debug.UnlockAvatars);
        Button("UnlockPaints", debug.transform, debug.UnlockPaints);
        Button("UnlockVehicles", debug.transform, debug.UnlockVehicles);
        Button("AddXP", debug.transform, () => debug.AddXP(100));
        Button("DisconnectServerLink", debug.transform, debug.DisconnectServerLink);
        Button("DisconnectRelay", debug.transform, debug.DisconnectRelay);
        Button("AddChallenge", debug.transform, debug.AddChallenge);
        Button("CompleteChallenge", debug.transform, debug.CompleteChallenge);

        ActivateRoots();
    }

    /// <summary>
    /// The prefab the Initializer spawns once and keeps across loads: the network, the server link,
    /// the level loader and the network overlay.
    /// </summary>
    public static GameObject ManagedObjects()
    {
        // Later calls return the cached prefab, so Program.Mode, the server settings and GameData
        // are read only on the first call; changing them afterwards does not reach this prefab.
        if (managedObjects != null)
        {
            return managedObjects;
        }

        managedObjects = EngineHost.NewPrefab("ManagedObjects");
        managedObjects.tag = "ManagedObject";
        // gamePrefabs takes the array GameData.NetworkPrefabs holds right now; since AddPrefabs
        // replaces that array with a new one, it must already have run, as Program does before
        // loading the menu.
        var network = managedObjects.AddComponent<Network>();
        network.mode = Program.Mode;
        network.gamePrefabs = GameData.NetworkPrefabs;
        var server = managedObjects.AddComponent<ServerAPI>();
        // The development host and port get the same values as the main ones, so both point at the
        // server given by --server.
        server.host = server.developmentHost = Program.ServerHost;
        server.port = server.developmentPort = Program.ServerPort;
        var loader = managedObjects.AddComponent<LevelLoader>();
        // The loader's menu scene name matches the "Menu" scene Program registers.
        loader.menuScene = "Menu";
        loader.info = GameData.Info;
        managedObjects.AddComponent<NetworkDebugger>();
        return managedObjects;
    }
}
