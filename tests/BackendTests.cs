extern alias server;

using System;
using System.Diagnostics;
using System.Threading;
using Finger.Profile;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The connection flow's jobs, through the game's own network code against the backend stand-in
/// (its link service and relay) started in this process on free loopback ports.
/// </summary>
public class BackendTests : TestWorld, IDisposable
{
    readonly server::Relay relay = new server::Relay(0, "sharedkey");
    server::LinkService link;
    Thread relayThread;

    void StartBackend(string minVersion = "0")
    {
        relay.Start();
        link = new server::LinkService(0, "127.0.0.1:" + relay.Port, minVersion, "fame", null);
        link.Start();
        relayThread = new Thread(relay.Run) { IsBackground = true };
        relayThread.Start();
    }

    /// <summary>
    /// The game's managed objects as the menu makes them: the network and the server link.
    /// </summary>
    void StartGame(Network.NetworkMode mode = Network.NetworkMode.Client)
    {
        // The game keeps its first ServerAPI for the whole process.
        ServerAPI.Instance = null;
        var managed = new GameObject("ManagedObjects");
        managed.SetActive(false);
        managed.AddComponent<Network>().mode = mode;
        var api = managed.AddComponent<ServerAPI>();
        api.host = "127.0.0.1";
        api.port = link.Port;
        managed.SetActive(true);
    }

    static ConnectingPopup Popup()
    {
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
    /// Runs frames until the condition holds, for at most ten seconds.
    /// </summary>
    static void Until(Func<bool> condition)
    {
        var watch = Stopwatch.StartNew();
        while (!condition())
        {
            Assert.True(watch.Elapsed.TotalSeconds < 10, "timed out");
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
        Assert.InRange(ServerAPI.TimeOffset, -1000, 1000);
    }

    [Fact]
    public void VersionBelowTheMinimumShowsTheUpdatePopup()
    {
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

        ServerAPI.Instance.UpdatePlayerName(id, "Alice");
        JObject board = null, position = null;
        ServerAPI.Instance.FetchRankLeaderboard(0, 10, msg => board = msg);
        ServerAPI.Instance.FetchRankLeaderboardPosition(id, msg => position = msg);
        Until(() => board != null && position != null);

        var entry = (JObject)Assert.Single((JArray)board["Entries"]);
        Assert.Equal("Alice", (string)entry["Name"]);
        Assert.Equal(id, (string)entry["PlayerId"]);
        Assert.Equal(0, (int)position["Position"]);
    }

    [Fact]
    public void ProfileSavedOnTheServerLoadsBackWholeOnTheNextStart()
    {
        StartBackend();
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
        var expected = JObject.FromObject(profile);

        Restart();
        PlayerProfile.saveMethod = PlayerProfile.SaveMethod.Server;
        StartGame();
        PlayerProfile loaded = null;
        PlayerProfile.Load(p => loaded = p);
        Until(() => loaded != null);

        Assert.NotSame(profile, loaded);
        Assert.Equal(profile.LastQuestCollect, loaded.LastQuestCollect);
        var actual = JObject.FromObject(loaded);
        expected.Remove("lastQuestCollect");
        actual.Remove("lastQuestCollect");
        Assert.Equal(expected.ToString(), actual.ToString());
        Assert.Equal(250, GameData.Coin.Count(loaded.Inventory));
    }

    public new void Dispose()
    {
        EngineHost.Reset();
        link?.Stop();
        relay.Stop();
        relayThread?.Join();
        base.Dispose();
    }
}
