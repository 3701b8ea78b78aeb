/*
 * Loads the example's arenas by name through scenes registered with EngineHost, advances time with
 * Run, RunUntil or EngineHost.Frame, and drives play by faking collider contacts and invoking
 * button click events. Assertions read HUD and result text through TMP_Text components found by
 * hierarchy path. The constructor must build and activate the managed object before any test loads
 * a scene. Each test then loads an arena, optionally adjusts its game mode, and calls Connect
 * before play starts.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Finger.Items;
using Finger.Profile;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// The arenas as the example builds them, played in Local mode (this machine is player 1) with the
/// managed objects of the menu but the server link, whose Connected report each test gives.
/// </summary>
public class ArenaTests : TestWorld
{
    public ArenaTests()
    {
        // No initializer has run, so the arena's game mode starts one, which finds these.
        FootballArena.AddPrefabs();
        // The object stays inactive while its Network and LevelLoader fields are set and is
        // activated only at the end. Under Unity's rules, Awake on the added components waits for
        // activation, so their startup code sees the mode, prefabs, menu scene and info already
        // filled in.
        var managed = new GameObject("ManagedObjects");
        managed.SetActive(false);
        managed.tag = "ManagedObject";
        var network = managed.AddComponent<Network>();
        network.mode = Network.NetworkMode.Local;
        network.gamePrefabs = GameData.NetworkPrefabs;
        var loader = managed.AddComponent<LevelLoader>();
        loader.menuScene = "Menu";
        loader.info = GameData.Info;
        // Keeps the object alive across the Single-mode loads that replace each arena, including
        // the return to Menu.
        Object.DontDestroyOnLoad(managed);
        managed.SetActive(true);

        // Menu is built empty because a test only needs it to exist as the match's exit target,
        // which is checked by its active scene name.
        EngineHost.RegisterScene("Menu", () => { });
        EngineHost.RegisterScene("TagArena", TagArena.Build);
        EngineHost.RegisterScene("FootballArena", FootballArena.Build);
    }

    static void Load(string scene)
    {
        // LoadScene only queues the load, which EngineHost performs at the end of a frame. The Run
        // call that follows gives the arena time to be built before a test inspects it.
        SceneManager.LoadScene(scene);
        Run(0.2f);
    }

    /// <summary>
    /// The server link reports connected: the game mode looks for its session.
    /// </summary>
    static void Connect()
    {
        Network.ConnectionStatusChanged(Network.NetworkConnectionStatus.Connected);
        Run(0.2f);
    }

    /// <summary>
    /// Runs frames in real time (sessions end by the clock) until the condition holds.
    /// </summary>
    static void RunUntil(Func<bool> condition)
    {
        // Each pass sleeps 50 ms and then advances 0.1 s of game time. This gives about 100 passes
        // before the 5-second wall-clock limit.
        var clock = Stopwatch.StartNew();
        while (!condition() && clock.Elapsed.TotalSeconds < 5)
        {
            Thread.Sleep(50);
            EngineHost.Frame(0.1f);
        }
        // Checked once more so that a timeout fails the test instead of returning quietly.
        Assert.True(condition());
    }

    /// <summary>
    /// These lookups take full hierarchy paths such as Canvas/HUD/Message and throw if nothing is
    /// found at that path.
    /// </summary>
    static Collider Collider(string path) => GameObject.Find(path).GetComponent<Collider>();

    /// <summary>
    /// Invoking onClick calls the listeners directly, so the button's interactable flag plays no
    /// part.
    /// </summary>
    static void Click(string path) => GameObject.Find(path).GetComponent<Button>().onClick.Invoke();

    static string Text(string path) => GameObject.Find(path).GetComponent<TMP_Text>().text;

    [Fact]
    public void TagMatchSpawnsTheCarAndBotsPassesTheCrownGivesPowerupsAndRespawnsFromThePit()
    {
        Load("TagArena");
        Connect();
        var car = Network.Scene.LocalPlayer.GetComponent<VehicleController>();
        Assert.Equal(PlayerProfile.local.Name, car.name);
        // Ten seconds of frames give the arena time to add one more player besides this one.
        Run(10f);
        Assert.Equal(2, Network.Scene.Players.Count);

        var body = car.body.GetComponent<Collider>();
        // Touching the crown's collider with the car body hands the crown to the car.
        EngineHost.Contact(Object.FindObjectOfType<VehicleTag>().GetComponent<Collider>(), body, ContactPhase.Enter);
        Run(0.1f);
        Assert.Same(car, car.GetComponentInChildren<VehicleTag>().vehicle);
        Assert.Equal(car.name + " stole the crown!", Text("Canvas/HUD/Message"));
        EngineHost.Contact(Collider("DropZone"), body, ContactPhase.Enter);
        Run(0.1f);
        Assert.Null(car.GetComponentInChildren<VehicleTag>());
        Assert.Equal("You returned the crown!", Text("Canvas/HUD/Message"));
        Assert.InRange(TagGameMode.Instance.Match.LocalPlayer.score, 60, 62);

        EngineHost.Contact(Collider("Powerups/Powerup"), body, ContactPhase.Enter);
        Run(0.1f);
        Assert.NotNull(GameObject.Find("Canvas/HUD/ActionButton/Icon"));
        Click("Canvas/HUD/ActionButton");
        Run(0.2f);
        Assert.Single(Object.FindObjectsOfType<GravityField>());

        // Falling into the pit destroys the car, and the 2.2 seconds let the respawn happen.
        EngineHost.Contact(Collider("Pit"), body, ContactPhase.Enter);
        Run(2.2f);
        // Unity's overloaded == reports a destroyed object as null, while Assert.Null would still
        // see the live C# reference.
        Assert.True(car == null);
        Assert.Equal(PlayerProfile.local.Name, Network.Scene.LocalPlayer.name);
    }

    /// <summary>
    /// A one-second tag match, with a challenge that counts matches, played to its result screen;
    /// the other players score 10 and this one nothing.
    /// </summary>
    static void PlayShortTagMatch(int otherPlayers)
    {
        // Gives the profile one match-counting quest so that its progress can be read after the
        // match.
        GameData.Quests[0].AddToInventory(PlayerProfile.local.Inventory, 1);
        Load("TagArena");
        // Set after the load builds the game mode and before Connect starts the session.
        TagGameMode.Instance.sessionLength = 1;
        Connect();
        // Ids start at 2 because this machine is player 1, so otherPlayers 3 adds ids 2, 3 and 4.
        for (byte id = 2; id < 2 + otherPlayers; id++)
        {
            TagGameMode.Instance.Match.SetPlayer(new MatchPlayerInfo { playerId = id, name = "Bot" + id, vehicle = "vehicle01", score = 10 });
        }

        RunUntil(() => GameObject.Find("Canvas/MatchResultScreen(Clone)") != null);
        Run(0.1f);
    }

    [Fact]
    public void TagMatchEndShowsResultsThenSavedRewardsThenTheMenu()
    {
        PlayShortTagMatch(0);
        Assert.Equal("RESULTS", Text("Canvas/MatchResultScreen(Clone)/Title"));
        Assert.Equal("1st", Text("Canvas/MatchResultScreen(Clone)/Results/MatchResultItem(Clone)/Placement"));
        Assert.Equal(1, PlayerProfile.local.Inventory.GetItem<QuestToken>("quest_matches").CurrentProgress);

        Click("Canvas/MatchResultScreen(Clone)/Next");
        Run(1f);
        Assert.Equal("REWARDS", Text("Canvas/MatchResultScreen(Clone)/Title"));
        Assert.NotNull(GameObject.Find("Canvas/MatchResultScreen(Clone)/Rewards/RewardItemXP(Clone)"));
        Click("Canvas/MatchResultScreen(Clone)/Next");
        Run(1f);
        Assert.Equal("Menu", SceneManager.GetActiveScene().name);

        // The fame and battle-pass counts are read after Restart, so they reflect what the match
        // saved.
        Restart();
        Assert.Equal(50, GameData.Fame.Count(PlayerProfile.local.Inventory));
        Assert.Equal(2, BattlePass.Current.Count(PlayerProfile.local.Inventory));
    }

    [Fact]
    public void TagMatchCountsForALocalPlayerPlacedBelowTheTopThree()
    {
        PlayShortTagMatch(3);
        // Three players on 10 and this one on 0 put the local player fourth. The result list still
        // shows three entries, but the quest still counts the match.
        Assert.Equal(3, GameObject.Find("Canvas/MatchResultScreen(Clone)/Results").transform.childCount);
        Assert.Equal(1, PlayerProfile.local.Inventory.GetItem<QuestToken>("quest_matches").CurrentProgress);
    }

    [Fact]
    public void FootballSpawnsFromTheLobbyScoresAGoalAndAnOwnGoalAndEndsInTheLobby()
    {
        Load("FootballArena");
        // A two-second join window, set before Connect, keeps the lobby phase short.
        Object.FindObjectOfType<FootballGameMode>().joinWindow = 2;
        Connect();
        Assert.NotNull(GameObject.Find("Canvas/Lobby"));

        Click("Canvas/Ok");
        Run(0.2f);
        Assert.Null(GameObject.Find("Canvas/Lobby"));
        Assert.Equal("Player", Network.Scene.LocalPlayer.name);
        EngineHost.Contact(Collider("Ball(Clone)/Body"), Collider("RedGoal"), ContactPhase.Enter);
        Run(0.1f);
        Assert.Equal("GOAL!", Text("Canvas/HUD/Message"));
        Assert.Contains("<color=#0080ff>1</color>", Text("Canvas/HUD/Score"));

        // An own goal, once the scored ball is gone, is a point for the other team.
        Run(1.6f);
        EngineHost.Contact(Collider("Ball(Clone)/Body"), Collider("BlueGoal"), ContactPhase.Enter);
        Run(0.1f);
        Assert.Equal("WRONG GOAL!", Text("Canvas/HUD/Message"));
        Assert.Contains("<color=#ff4040>1</color> - <color=#0080ff>1</color>", Text("Canvas/HUD/Score"));

        RunUntil(() => GameObject.Find("Canvas/Lobby") != null);
        Assert.Equal("NEXT", Text("Canvas/Ok/Label"));
        // Back in the lobby the local car no longer exists, and this uses Unity's overloaded null
        // check again.
        Assert.True(Network.Scene.LocalPlayer == null);
    }
}
