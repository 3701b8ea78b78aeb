/*
 * Drives the game's own network code end to end against a backend run inside the test process.
 * Each test starts the relay and link service, builds the game's managed objects aimed at the
 * link's port, and then steps engine frames through Until. Until stops once a condition holds or
 * fails after twenty seconds. Multi-player tests launch the example program as separate dotnet
 * processes through Instance, send it commands on standard input and search its standard output
 * for what it saw. StartBackend must come before StartGame, which reads link.Port, and any arena
 * load comes after both. Dispose resets the engine host, stops both services and waits for the
 * relay thread.
 */
extern alias server;

using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Finger.Profile;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The connection flow's jobs, through the game's own network code against the backend stand-in
/// (its link service and relay) started in this process on free loopback ports.
/// </summary>
public class BackendTests : TestWorld, IDisposable
{
    /// <summary>
    /// Created together with the test so Dispose can always stop it, even when StartBackend never
    /// ran; its actual port is read back from relay.Port once it has started.
    /// </summary>
    readonly server::Relay relay = new server::Relay(0, "sharedkey");
    /// <summary>
    /// Null until StartBackend runs, which is why Dispose stops it with a null check.
    /// </summary>
    server::LinkService link;
    Thread relayThread;

    /// <summary>
    /// Starts the relay and the link service; the link hands out the relay, or relayServer when given.
    /// </summary>
    void StartBackend(string minVersion = "0", string relayServer = null)
    {
        // The relay starts first so that its port is known when the link service is told where to
        // send clients.
        relay.Start();
        // With no relayServer given, clients are pointed at this relay's loopback address; the
        // minimum version of "0" is what every connecting test uses.
        link = new server::LinkService(0, relayServer ?? "127.0.0.1:" + relay.Port, minVersion, "fame", null);
        link.Start();
        // The thread is a background thread so a test that fails before Dispose cannot keep the
        // test process alive; Dispose joins it after relay.Stop.
        relayThread = new Thread(relay.Run) { IsBackground = true };
        relayThread.Start();
    }

    /// <summary>
    /// The game's managed objects as the menu makes them: the network and the server link.
    /// </summary>
    void StartGame(Network.NetworkMode mode = Network.NetworkMode.Client, int serverPort = 0)
    {
        // The game keeps its first ServerAPI for the whole process.
        ServerAPI.Instance = null;
        FootballArena.AddPrefabs();
        var managed = new GameObject("ManagedObjects");
        // Components added to an inactive object do not run Awake until the object is activated,
        // so mode, prefabs, port and host are all set before the game code reads them.
        managed.SetActive(false);
        managed.tag = "ManagedObject";
        var network = managed.AddComponent<Network>();
        network.mode = mode;
        network.gamePrefabs = GameData.NetworkPrefabs;
        if (serverPort != 0)
        {
            // In Server mode Network listens on its fixed port; the test gives it a free one.
            typeof(Network).GetField("port", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(network, serverPort);
        }
        var api = managed.AddComponent<ServerAPI>();
        api.host = "127.0.0.1";
        // The game is given the link service's port, not the relay's; the relay address comes back
        // to it through the link.
        api.port = link.Port;
        // Kept across the scene load in LoadArena, so the network and the link survive into the
        // arena.
        UnityEngine.Object.DontDestroyOnLoad(managed);
        managed.SetActive(true);
    }

    /// <summary>
    /// The build list as the program registers it, and the arena loaded once connected, as from the menu.
    /// </summary>
    static void LoadArena(string arena)
    {
        // The arena is loaded only once the relay connection is up, as it would be from the menu.
        Until(() => Network.ConnectionStatus == Network.NetworkConnectionStatus.Connected);
        EngineHost.RegisterScene("Menu", () => { });
        EngineHost.RegisterScene("TagArena", TagArena.Build);
        EngineHost.RegisterScene("FootballArena", FootballArena.Build);
        SceneManager.LoadScene(arena);
    }

    /// <summary>
    /// Another game instance: the example program in its own process, in Client mode against the
    /// link service, driven by its commands.
    /// </summary>
    sealed class Instance : IDisposable
    {
        readonly Process process;
        readonly StringBuilder output = new StringBuilder();
        /// <summary>
        /// A settings file unique to this process, so instances and tests never share saved state;
        /// Dispose deletes it.
        /// </summary>
        readonly string prefs = Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid().ToString("N") + ".txt");

        public Instance(int linkPort)
        {
            // Standard input carries the commands and standard output the instance's log;
            // UseShellExecute must be false for either stream to be redirected.
            var start = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false
            };
            // ArgumentList quotes each entry separately, so the temp path is passed whole even if
            // it contains spaces.
            foreach (var arg in new[] { Path.Combine(AppContext.BaseDirectory, "Example.dll"), "--mode", "client",
                "--server", "127.0.0.1:" + linkPort, "--prefs", prefs })
            {
                start.ArgumentList.Add(arg);
            }
            process = Process.Start(start);
            // Lines arrive on a thread-pool thread while the test thread reads Output, so both
            // sides lock on output. At end of stream Data is null, and only a line break is
            // appended.
            process.OutputDataReceived += (sender, line) =>
            {
                lock (output)
                {
                    output.AppendLine(line.Data);
                }
            };
            // Reading starts only after the handler is attached; without it the pipe is never
            // drained and the instance could block while writing its log.
            process.BeginOutputReadLine();
            // Its menu is loaded after its first frame.
            Command("wait 1");
        }

        public string Output
        {
            get
            {
                lock (output)
                {
                    return output.ToString();
                }
            }
        }

        public int Count(string text)
        {
            // Counts whole lines, so a log with two "Player joined" lines gives 2 even though they
            // name different ids.
            return Output.Split('\n').Count(line => line.Contains(text));
        }

        public void Command(string line)
        {
            process.StandardInput.WriteLine(line);
        }

        /// <summary>
        /// Runs this process's frames until the instance's menu shows Connected, then taps the
        /// menu's level button, which opens the tag arena.
        /// </summary>
        public void EnterTagArena()
        {
            Until(() => Output.Contains("screen=connected_popup"));
            Command("click MainMenu/Level");
        }

        public void Dispose()
        {
            // Quit is requested only while the process is still running. A process that does not
            // exit within five seconds is killed before its settings file is removed.
            if (!process.HasExited)
            {
                Command("quit");
            }
            if (!process.WaitForExit(5000))
            {
                process.Kill();
            }
            File.Delete(prefs);
        }
    }

    static ConnectingPopup Popup()
    {
        // The window is built inactive and switched on only after every field is set, so the
        // popup's Awake and OnEnable see a complete window.
        var go = new GameObject("Connection");
        go.SetActive(false);
        var popup = go.AddComponent<ConnectingPopup>();
        popup.background = Child(go, "Background").AddComponent<Image>();
        popup.background.material = new Material((Shader)null);
        popup.root = Child(go, "Window");
        popup.title = Child(popup.root, "Title").AddComponent<TextMeshProUGUI>();
        popup.message = Child(popup.root, "Message").AddComponent<TextMeshProUGUI>();
        popup.spinner = Child(popup.root, "Spinner");
        popup.spinner.AddComponent<Image>().material = new Material((Shader)null);
        popup.goToStoreButton = Child(popup.root, "Store");
        go.SetActive(true);
        return popup;
    }

    static GameObject Child(GameObject parent, string name)
    {
        var child = new GameObject(name);
        child.transform.SetParent(parent.transform, false);
        return child;
    }

    /// <summary>
    /// Runs frames until the condition holds, for at most twenty seconds.
    /// </summary>
    static byte OtherPlayer()
    {
        // Returns the first player that is neither local nor an empty slot. When there is none,
        // FirstOrDefault yields a default pair whose key is 0, which is why callers wait for a
        // non-zero id.
        return Network.Scene.Players.FirstOrDefault(p => !Network.IsLocalPlayer(p.Key) && p.Value != null).Key;
    }

    static void Until(Func<bool> condition)
    {
        // Each pass runs one 0.02 s engine frame and then sleeps 10 ms, giving the relay thread,
        // the link service and other processes real time to answer. The deadline is checked before
        // each frame, so a condition that never holds fails with "timed out".
        var watch = Stopwatch.StartNew();
        while (!condition())
        {
            Assert.True(watch.Elapsed.TotalSeconds < 20, "timed out");
            EngineHost.Frame(0.02f);
            Thread.Sleep(10);
        }
    }

    [Fact]
    public void PopupTurnsToConnectedAndTimeIsSynced()
    {
        StartBackend();
        var popup = Popup();
        StartGame();

        Until(() => popup.message.text == "Connected!" && Network.IsTimeSyncDone);
        Assert.False(popup.spinner.activeSelf);
        // The client and the backend share one machine's clock, so the measured offset is expected
        // to stay within 1000 either way.
        Assert.InRange(ServerAPI.TimeOffset, -1000, 1000);
    }

    [Fact]
    public void VersionBelowTheMinimumShowsTheUpdatePopup()
    {
        // With the minimum at "1.1", the game counts as too old, and the connection flow is
        // expected to end at the store prompt instead of Connected.
        StartBackend("1.1");
        var popup = Popup();
        StartGame();

        Until(() => popup.message.text == "New Update Available");
        Assert.True(popup.goToStoreButton.activeSelf);
        Assert.False(ServerLink.Instance.IsConnected);
    }

    [Fact]
    public void NameChangeReachesTheLeaderboard()
    {
        StartBackend();
        StartGame();
        string id = PlayerProfile.local.PlayerId;
        Until(() => Network.ConnectionStatus == Network.NetworkConnectionStatus.Connected);

        // Both fetches are sent right after the rename without waiting for it, so the test expects
        // the link to answer them after the rename has taken effect.
        ServerAPI.Instance.UpdatePlayerName(id, "Alice");
        JObject board = null, position = null;
        ServerAPI.Instance.FetchRankLeaderboard(0, 10, msg => board = msg);
        ServerAPI.Instance.FetchRankLeaderboardPosition(id, msg => position = msg);
        Until(() => board != null && position != null);

        // The backend is new for each test, so this player is the board's only entry; position 0
        // is the top of a zero-based ranking.
        var entry = (JObject)Assert.Single((JArray)board["Entries"]);
        Assert.Equal("Alice", (string)entry["Name"]);
        Assert.Equal(id, (string)entry["PlayerId"]);
        Assert.Equal(0, (int)position["Position"]);
    }

    [Fact]
    public void ProfileSavedOnTheServerLoadsBackWholeOnTheNextStart()
    {
        StartBackend();
        // Set before StartGame so that this test's Load and Save go through the server save
        // method.
        PlayerProfile.saveMethod = PlayerProfile.SaveMethod.Server;
        StartGame();
        PlayerProfile profile = null;
        PlayerProfile.Load(p => profile = p);
        Until(() => profile != null);

        profile.Name = "Alice";
        profile.LastQuestCollect = new DateTime(2024, 5, 1);
        GameData.Coin.AddToInventory(profile.Inventory, 250);
        GameData.Fame.AddToInventory(profile.Inventory, 40);
        GameInfo.Instance.vehicles[1].AddToInventory(profile.Inventory, 1);
        Quest.All[0].AddToInventory(profile.Inventory, 1);
        bool saved = false;
        PlayerProfile.Save(p => saved = true);
        Until(() => saved);
        // A snapshot taken after the save completes, compared field by field with the reloaded
        // profile.
        var expected = JObject.FromObject(profile);

        // Restart begins a new world, so the save method is set again and StartGame builds a new
        // network and link for the second load.
        Restart();
        PlayerProfile.saveMethod = PlayerProfile.SaveMethod.Server;
        StartGame();
        PlayerProfile loaded = null;
        PlayerProfile.Load(p => loaded = p);
        Until(() => loaded != null);

        Assert.NotSame(profile, loaded);
        Assert.Equal(profile.LastQuestCollect, loaded.LastQuestCollect);
        var actual = JObject.FromObject(loaded);
        // The date is compared as a DateTime just above and left out of the JSON text, which then
        // checks every other field.
        expected.Remove("lastQuestCollect");
        actual.Remove("lastQuestCollect");
        Assert.Equal(expected.ToString(), actual.ToString());
        Assert.Equal(250, GameData.Coin.Count(loaded.Inventory));
    }

    [Fact]
    public void TwoClientsPlayOneTagSession()
    {
        StartBackend();
        StartGame();
        LoadArena("TagArena");
        Until(() => Network.IsConnectedToSession);

        // The other instance joins only after this client is in its session, so both ends must
        // report the other: otherId here, and this playerId in the other instance's log.
        using var other = new Instance(link.Port);
        other.EnterTagArena();
        Until(() => OtherPlayer() != 0);
        byte otherId = OtherPlayer();
        var otherCar = Network.Scene.Players[otherId];
        var otherBody = otherCar.GetComponent<VehicleController>().body;
        // The trailing line break stops a shorter id from matching a longer one; for example, id 1
        // does not match "Player joined: 12".
        Until(() => other.Output.Contains("Player joined: " + Network.playerId + "\n"));

        // The other car sits on the crown until the crown is out of its spawn time and moves onto
        // that car; the other instance, now holding it, scores.
        var crown = UnityEngine.Object.FindObjectOfType<VehicleTag>();
        EngineHost.Contact(crown.GetComponent<Collider>(), otherBody.GetComponent<Collider>(), ContactPhase.Enter);
        Until(() =>
        {
            if (crown)
            {
                // The check skips the contact once the crown is destroyed, because a destroyed
                // Unity object compares false.
                EngineHost.Contact(crown.GetComponent<Collider>(), otherBody.GetComponent<Collider>(), ContactPhase.Stay);
            }
            return otherCar.GetComponentInChildren<VehicleTag>() != null && TagGameMode.Instance.Match.GetPlayer(otherId).score > 0;
        });
        // The crown found at the start is gone, so the one now under the other car is a different
        // object.
        Assert.False(crown);
        Assert.Equal(0, TagGameMode.Instance.Match.LocalPlayer.score);
    }

    [Fact]
    public void PeerJoiningLaterGetsTheCarBackFromThePitWithoutItsPowerup()
    {
        StartBackend();
        StartGame();
        using var other = new Instance(link.Port);
        LoadArena("TagArena");
        Until(() => Network.IsConnectedToSession && Network.Scene.LocalPlayer != null);

        // The car takes a powerup and falls into the pit with it; it comes back without it.
        var car = Network.Scene.LocalPlayer;
        var body = car.GetComponent<VehicleController>().body.GetComponent<Collider>();
        var pickup = UnityEngine.Object.FindObjectOfType<Collectible>().GetComponent<Collider>();
        Until(() =>
        {
            EngineHost.Contact(pickup, body, ContactPhase.Enter);
            return car.GetComponent<Hero>().powerup.component != null;
        });
        EngineHost.Contact(UnityEngine.Object.FindObjectOfType<KillTrigger>().GetComponent<Collider>(), body, ContactPhase.Enter);
        // A respawn produces a new local player object, so a non-null player that differs from the
        // old car shows the return from the pit.
        Until(() => Network.Scene.LocalPlayer != null && Network.Scene.LocalPlayer != car);

        other.EnterTagArena();
        // The later joiner must still see this player, whose car was replaced after it lost the
        // powerup.
        Until(() => other.Output.Contains("Player joined: " + Network.playerId + "\n"));
    }

    [Fact]
    public void SecondServerAPILeavesTheFirstOnesLinkAlone()
    {
        StartBackend();
        StartGame();
        Until(() => ServerLink.Instance.IsConnected);

        // A second ServerAPI is made and destroyed while the first one's link is connected; the
        // test expects neither step to throw and the shared link to stay up.
        var second = new GameObject("ServerAPI").AddComponent<ServerAPI>();
        Run(0.2f);
        UnityEngine.Object.Destroy(second.gameObject);
        Run(0.2f);

        Assert.Empty(Exceptions);
        Assert.True(ServerLink.Instance.IsConnected);
    }

    [Fact]
    public void FootballGoalShowsOnTheOtherInstance()
    {
        StartBackend();
        StartGame();
        LoadArena("FootballArena");
        Until(() => Network.IsConnectedToSession);
        var mode = FootballGameMode.Instance;
        // Confirms the football start prompt for this player, as its Ok button would.
        mode.OkButtonClicked();

        // The other instance goes to the football arena through the tag arena and spawns its car.
        using var other = new Instance(link.Port);
        other.EnterTagArena();
        // As in the constructor, a wait lets the instance run before the next command looks for
        // its button.
        other.Command("wait 1");
        other.Command("click Canvas/HUD/Level");
        other.Command("wait 1");
        other.Command("click Ok");
        Until(() => OtherPlayer() != 0);

        void Score(string goal)
        {
            // The scored ball stays for 1.5 s next to its replacement.
            Until(() => UnityEngine.Object.FindObjectsOfType<Football>().Length == 1);
            // The collider sits on a child of the ball, so it is searched for below the Football.
            var ball = UnityEngine.Object.FindObjectOfType<Football>().GetComponentInChildren<Collider>();
            EngineHost.Contact(ball, GameObject.Find(goal).GetComponent<Collider>(), ContactPhase.Enter);
        }
        void UntilTheOtherShows(string score)
        {
            int frames = 0;
            Until(() =>
            {
                // Because frames starts at 0, the first pass asks for a screen dump, and so does
                // every 50th pass after it, about one simulated second at 0.02 s a frame.
                if (frames++ % 50 == 0)
                {
                    other.Command("screen");
                }
                // Only the HUD score line counts, so an older dump showing the previous score does
                // not end the wait.
                return other.Output.Split('\n').Any(line => line.StartsWith("Canvas/HUD/Score") && line.Contains(score));
            });
        }

        Score("RedGoal");
        // A goal into RedGoal counts for blue, whose colour is #0080ff.
        Assert.Contains("#0080ff>1<", mode.scoreText.text);
        UntilTheOtherShows("#ff4040>0</color> - <color=#0080ff>1<");

        // Another goal, then an own goal: the other instance reads both counts of every update.
        Score("RedGoal");
        Score("BlueGoal");
        // Red goal, red goal, then blue goal leaves blue at 2 and red at 1.
        UntilTheOtherShows("#ff4040>1</color> - <color=#0080ff>2<");
    }

    [Fact]
    public void ServerModeInstanceRelaysForClients()
    {
        int serverPort;
        // Binding UDP port 0 and then closing the socket yields a port that is free at that
        // moment, for the game's server to listen on.
        using (var probe = new UdpClient(0))
        {
            serverPort = ((IPEndPoint)probe.Client.LocalEndPoint).Port;
        }
        // The link hands clients this game's own address instead of the in-process relay.
        StartBackend(relayServer: "127.0.0.1:" + serverPort);
        StartGame(Network.NetworkMode.Server, serverPort);

        // Two Client-mode instances reach it and play one tag session through it.
        using var first = new Instance(link.Port);
        using var second = new Instance(link.Port);
        first.EnterTagArena();
        second.EnterTagArena();
        // Each instance's log must hold at least two join lines before the session-ready lines are
        // awaited.
        Until(() => first.Count("Player joined") >= 2 && second.Count("Player joined") >= 2);
        Until(() => first.Output.Contains("Session ready.") && second.Output.Contains("Session ready."));
    }

    /// <summary>
    /// The new keyword hides TestWorld.Dispose, and because this class lists IDisposable again,
    /// xUnit's Dispose call maps here; it then calls the base. The engine is reset first, then the
    /// link and relay are stopped, and Join waits for Run to end.
    /// </summary>
    public new void Dispose()
    {
        EngineHost.Reset();
        link?.Stop();
        relay.Stop();
        relayThread?.Join();
        base.Dispose();
    }
}
