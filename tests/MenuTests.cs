/*
 * Builds only the menu objects each test needs, wires them as the scene does, and drives them
 * through public calls, button clicks and TestWorld's Run frames. The challenge tests share
 * questScreen, checks and menu.rewardView, while the debug tests read menu.infoText for each
 * report. Tests that reload call Restart and check the saved profile again. The disconnect test
 * brings its own TCP listener and LiteNetLib relay, which its own Until polls every pass.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Finger.Items;
using Finger.Profile;
using LiteNetLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The menu's jobs: the challenges screen, the debug panel, the item labels and the result popup.
/// </summary>
public class MenuTests : TestWorld
{
    /// <summary>
    /// Filled by BuildMenu; questScreen and checks stay null unless the challenges were asked for.
    /// </summary>
    MenuManager menu;
    DebugSettings debug;
    HiddenDebugButton hiddenButton;
    QuestScreen questScreen;
    ProgressChecks checks;

    /// <summary>
    /// Read fresh on each use, so after Restart it returns the reloaded profile.
    /// </summary>
    static PlayerProfile Profile => PlayerProfile.local;

    /// <summary>
    /// The part of the menu scene these jobs use, wired as the scene wires it, then started.
    /// </summary>
    void BuildMenu(bool withChallenges = false)
    {
        // A fixed draw order for the random challenges, so each test draws the same ones.
        UnityEngine.Random.InitState(7);
        var main = new GameObject("MainMenu");
        // Kept inactive while it is wired, so the components' Awake runs with every reference set;
        // Run then lets their first frames happen.
        main.SetActive(false);
        menu = main.AddComponent<MenuManager>();
        menu.infoText = Child<TextMeshProUGUI>(main, "Info");
        menu.rewardView = Child<RewardView>(main, "RewardView");
        menu.rewardView.root = Child(menu.rewardView.gameObject, "Root");
        menu.rewardView.rewardList = Child(menu.rewardView.root, "Rewards").transform;
        debug = Child<DebugSettings>(main, "DebugSettings");
        hiddenButton = Child<HiddenDebugButton>(main, "HiddenDebugButton");

        if (withChallenges)
        {
            checks = Child<ProgressChecks>(main, "ChallengesButton");
            checks.marker = Child(checks.gameObject, "Marker");
            questScreen = Child<QuestScreen>(main, "QuestScreen");
            questScreen.rewardView = menu.rewardView;
            questScreen.checks = checks;
            questScreen.root = Child(questScreen.gameObject, "Root");
            questScreen.scrollView = Child<RectTransform>(questScreen.root, "ScrollView");
            questScreen.scrollView.sizeDelta = new Vector2(600f, 900f);
            questScreen.content = Child<RectTransform>(questScreen.scrollView.gameObject, "Content");
            questScreen.questViewPrefab = GameData.QuestViewPrefab;
            questScreen.collectQuestLabel = Child<TextMeshProUGUI>(questScreen.root, "CollectLabel");
        }

        main.SetActive(true);
        Run(0.1f);
    }

    static GameObject Child(GameObject parent, string name)
    {
        var child = new GameObject(name);
        child.transform.SetParent(parent.transform, false);
        return child;
    }

    static T Child<T>(GameObject parent, string name) where T : Component
    {
        return Child(parent, name).AddComponent<T>();
    }

    static void Click(Component button)
    {
        button.GetComponent<Button>().onClick.Invoke();
    }

    /// <summary>
    /// The rows are found again on each use, so redraws and claims show up.
    /// </summary>
    QuestView[] Rows => questScreen.content.GetComponentsInChildren<QuestView>();

    string Info => menu.infoText.text;

    static void MakeReady(QuestToken token)
    {
        // Fires the quest's first success condition as many times as it requires, which makes the
        // token ready to claim.
        var condition = token.QuestAsset.successConditions[0];
        for (int i = 0; i < condition.RequiredEventCount; i++)
        {
            condition.Event.Invoke();
        }
    }

    // The challenges screen

    [Fact]
    public void ChallengesScreenShowsTheDaysChallengesAndClaimsAReadyOne()
    {
        BuildMenu(withChallenges: true);

        questScreen.Draw();

        var tokens = Profile.Inventory.GetItems<QuestToken>();
        // Three challenges are drawn at the start, using up the day's credits, and the rows follow
        // the token order.
        Assert.Equal(3, tokens.Count);
        Assert.Equal(0, Profile.availableQuests);
        Assert.Equal(tokens.Select(t => t.QuestAsset.header), Rows.Select(r => r.headerLabel.text));
        Assert.All(Rows, r => Assert.False(r.claimButton.activeSelf));
        // No row can be claimed yet, so the challenges button shows no marker.
        Assert.False(checks.marker.activeSelf);

        var token = tokens[0];
        var quest = token.QuestAsset;
        var reward = quest.reward[0];
        int held = reward.asset.Count(Profile.Inventory);
        MakeReady(token);
        Run(0.1f);
        // After a frame the marker appears and exactly one row offers a claim.
        Assert.True(checks.marker.activeSelf);
        var row = Rows.Single(r => r.claimButton.activeSelf);
        Assert.Equal(quest.header, row.headerLabel.text);

        // A credit is given before the claim so a new challenge can be drawn in place of the
        // claimed one; afterwards the count is back to three and the credit is spent.
        Profile.availableQuests = 1;
        Click(row.claimButton.transform);
        Run(0.1f);

        Assert.Equal(held + reward.amount, reward.asset.Count(Profile.Inventory));
        // The first reward shown uses the item prefab type of the reward's asset.
        Assert.IsType(reward.asset.rewardItemPrefab.GetType(), menu.rewardView.rewardList.GetChild(0).GetComponent<RewardItem>());
        Assert.DoesNotContain(token, Profile.Inventory.GetItems<QuestToken>());
        Assert.Equal(3, Profile.Inventory.Count<QuestToken>());
        Assert.Equal(0, Profile.availableQuests);
        Assert.Equal(3, Rows.Length);
        Assert.False(checks.marker.activeSelf);

        // The reward and the redrawn challenges were saved, so they survive a restart.
        Restart();
        Assert.Equal(held + reward.amount, reward.asset.Count(Profile.Inventory));
        Assert.Equal(3, Profile.Inventory.Count<QuestToken>());
    }

    [Fact]
    public void ChallengeRowShowsProgressAndClaimsNothingBeforeItIsReady()
    {
        var quest = GameData.Quests[0];
        // Added before the menu starts, so the drawn rows include this quest.
        quest.AddToInventory(Profile.Inventory, 1);
        BuildMenu(withChallenges: true);
        questScreen.Draw();
        var row = Rows.Single(r => r.headerLabel.text == quest.header);
        var token = Profile.Inventory.GetItem<QuestToken>(quest.id);

        quest.successConditions[0].Event.Invoke();
        Run(0.1f);
        // One of three required events: the label reads "1 / 3" and the bar fills a third, checked
        // to three decimal places.
        Assert.Equal("1 / 3", row.progressLabel.text);
        Assert.Equal(1f / 3f, row.progressImage.fillAmount, 3);
        Assert.False(row.claimButton.activeSelf);

        // Claiming a row that is not ready keeps the token and grants and shows nothing.
        row.Claim();
        Assert.Contains(token, Profile.Inventory.GetItems<QuestToken>());
        Assert.Equal(0, GameData.BattlePass.Count(Profile.Inventory));
        Assert.Equal(0, menu.rewardView.rewardList.childCount);
    }

    [Fact]
    public void DayCreditsAreCappedAndTheCountdownShowsOnceTheyRunOut()
    {
        Profile.LastQuestCollect = DailyQuest.DateNow.Date.AddDays(-2);
        Profile.availableQuests = 1;
        BuildMenu(withChallenges: true);

        // 1 + 2 days of 3 credits is capped at 3, all taken at once.
        Assert.Equal(3, Profile.Inventory.Count<QuestToken>());
        Assert.Equal(0, Profile.availableQuests);
        Assert.Equal(DailyQuest.DateNow.Date, Profile.LastQuestCollect);

        questScreen.Draw();
        // With all three challenges held the label is empty; freeing a slot with no credits left
        // brings the countdown.
        Assert.Equal("", questScreen.collectQuestLabel.text);

        GameData.Quests.First(q => q.Count(Profile.Inventory) > 0).SubtractFromInventory(Profile.Inventory, 1);
        questScreen.Draw();
        Assert.StartsWith("New challenges in: ", questScreen.collectQuestLabel.text);
        Assert.Equal(2, Profile.Inventory.Count<QuestToken>());
    }

    [Fact]
    public void RewardRowFitsAVehicleModelTurnedHalfAround()
    {
        BuildMenu();
        var vehicle = GameData.Vehicles[1];
        // The model is turned 180 degrees about z before the reward view creates its copy.
        vehicle.itemPrefab.transform.GetChild(0).localRotation = Quaternion.Euler(0, 0, 180);

        menu.rewardView.Open(Profile, new[] { new BattleReward { asset = vehicle, amount = 1 } });

        var model = menu.rewardView.rewardList.GetChild(0).Find("Model").GetChild(0);
        Assert.Equal(50, model.localScale.x);
    }

    // The debug panel

    [Fact]
    public void DebugPanelUnlocksAddsXpSavesAndReports()
    {
        BuildMenu();

        // Added XP is shown at once in the reward view, with an XP item first.
        debug.AddXP(150);
        Assert.True(menu.rewardView.root.activeSelf);
        Assert.IsType<RewardItemXP>(menu.rewardView.rewardList.GetChild(0).GetComponent<RewardItem>());
        Assert.Equal(150, GameData.BattlePass.Count(Profile.Inventory));

        debug.UnlockAvatars();
        Assert.Equal("4 avatars unlocked", Info);
        debug.UnlockPaints();
        Assert.Equal("2 paints unlocked", Info);
        debug.UnlockVehicles();
        Assert.Equal("2 vehicles unlocked", Info);
        Assert.All(GameData.Avatars, a => Assert.Equal(1, a.Count(Profile.Inventory)));
        Assert.All(GameData.Vehicles, v => Assert.NotNull(Profile.Inventory.GetItem<VehicleStatus>(v.id)));
        Assert.All(GameData.Vehicles, v => Assert.Equal(1, v.customizations[0].Count(Profile.Inventory)));

        // The XP was saved with the reward; the unlocks only by this.
        debug.SaveProfile();
        Restart();
        Assert.Equal(150, GameData.BattlePass.Count(Profile.Inventory));
        Assert.All(GameData.Avatars, a => Assert.Equal(1, a.Count(Profile.Inventory)));
        // Both vehicles are still held after the reload, so the unlocks were saved.
        Assert.Equal(2, Profile.Inventory.GetItems<VehicleStatus>().Count);
    }

    [Fact]
    public void DebugChallengesAreAddedUpToThreeAndCompletedOneACall()
    {
        BuildMenu();

        // With no challenges held, there is nothing to complete.
        debug.CompleteChallenge();
        Assert.Equal("No challenges", Info);

        for (int i = 0; i < 3; i++)
        {
            debug.AddChallenge();
            Assert.Equal("Challenge added", Info);
        }
        Assert.Equal(3, Profile.availableQuests);
        // Each add gives a credit and a challenge; the fourth finds three already held and is
        // refused.
        debug.AddChallenge();
        Assert.Equal("Challenges full", Info);
        Assert.Equal(3, Profile.Inventory.Count<QuestToken>());

        debug.CompleteChallenge();
        Assert.Equal("Challenge completed", Info);
        // Each call completes one challenge; after all three are done, a further call reports them
        // as already completed.
        Assert.Equal(1, Profile.Inventory.GetItems<QuestToken>().Count(t => t.isReady));
        debug.CompleteChallenge();
        debug.CompleteChallenge();
        debug.CompleteChallenge();
        Assert.Equal("Challenges already completed", Info);
    }

    [Fact]
    public void DebugDisconnectsDropTheServerLinkAndTheRelay()
    {
        BuildMenu();
        // Stands in for the link service: the test only needs an accepted TCP connection and to
        // see it close.
        var server = new TcpListener(IPAddress.Loopback, 0);
        server.Start();
        var relayEvents = new EventBasedNetListener();
        // Only requests carrying this key are accepted, so the single connected peer awaited below
        // is the game's relay connection.
        relayEvents.ConnectionRequestEvent += request => request.AcceptIfKey("sharedkey");
        int relayDisconnects = 0;
        relayEvents.PeerDisconnectedEvent += (peer, info) => relayDisconnects++;
        var relay = new NetManager(relayEvents);
        // Port 0 on both loopback addresses; LocalPort gives the bound port for the game to
        // connect to.
        relay.Start(IPAddress.Loopback, IPAddress.IPv6Loopback, 0);
        var networkObject = new GameObject("Network");
        networkObject.SetActive(false);
        networkObject.AddComponent<Network>().mode = Network.NetworkMode.Client;
        networkObject.SetActive(true);
        try
        {
            // Accepting starts before Connect, so the incoming connection is caught.
            var accept = server.AcceptSocketAsync();
            ServerLink.Instance.Connect("127.0.0.1", ((IPEndPoint)server.LocalEndpoint).Port, "test");
            Network.ConnectToServer("127.0.0.1:" + relay.LocalPort);
            // Waits for all three: the connection accepted on the server side, the link up, and
            // one relay peer.
            Until(() => accept.IsCompleted && ServerLink.Instance.IsConnected && relay.ConnectedPeersCount == 1, relay);
            var serverSide = accept.Result;

            debug.DisconnectServerLink();
            Assert.False(ServerLink.Instance.IsConnected);
            serverSide.ReceiveTimeout = 5000;
            // Reads until Receive returns 0, the orderly close from the game's side; with the
            // five-second timeout, Receive throws instead of blocking forever if the close never
            // comes.
            while (serverSide.Receive(new byte[256]) > 0)
            {
            }

            debug.DisconnectRelay();
            // Relay disconnects arrive only through PollEvents, which this Until calls on every
            // pass.
            Until(() => relayDisconnects == 1, relay);
            serverSide.Close();
        }
        finally
        {
            // Destroyed at once rather than at the end of a frame, so the network is gone before
            // the relay and listener stop.
            UnityEngine.Object.DestroyImmediate(networkObject);
            relay.Stop();
            server.Stop();
        }
    }

    /// <summary>
    /// Runs frames (and the test relay) until the condition holds, for at most five seconds.
    /// </summary>
    static void Until(Func<bool> condition, NetManager relay)
    {
        var watch = Stopwatch.StartNew();
        while (!condition())
        {
            Assert.True(watch.Elapsed.TotalSeconds < 5, "timed out");
            // LiteNetLib hands connection requests and disconnects to the listener only during
            // PollEvents; without it the game's peer is never accepted.
            relay.PollEvents();
            EngineHost.Frame(0.02f);
            Thread.Sleep(10);
        }
    }

    [Fact]
    public void HiddenButtonTogglesNetworkStatsOnEveryTenthClick()
    {
        BuildMenu();

        // Nine clicks change nothing; the tenth turns the stats on and saves 1 under networkStats.
        for (int i = 0; i < 9; i++)
        {
            hiddenButton.OnClick();
        }
        Assert.Equal(0, PlayerPrefs.GetInt("networkStats", 0));
        hiddenButton.OnClick();
        Assert.Equal(1, PlayerPrefs.GetInt("networkStats", 0));
        Assert.Equal("Network stats: ON", Info);

        // Ten more clicks toggle the stats back off and save 0.
        for (int i = 0; i < 10; i++)
        {
            hiddenButton.OnClick();
        }
        Assert.Equal(0, PlayerPrefs.GetInt("networkStats", 0));
        Assert.Equal("Network stats: OFF", Info);
    }

    [Fact]
    public void DebugResetClearsTheSavedProfileAndQuits()
    {
        BuildMenu();
        debug.AddXP(50);
        string id = Profile.PlayerId;

        // Reset removes the saved profile stored under the player id and asks to quit; the next
        // start makes a new player with no XP.
        debug.ResetProfile();

        Assert.True(EngineHost.QuitRequested);
        Assert.False(PlayerPrefs.HasKey(id));
        Restart();
        Assert.NotEqual(id, Profile.PlayerId);
        Assert.Equal(0, GameData.BattlePass.Count(Profile.Inventory));
    }

    // The item labels

    [Fact]
    public void CoinsLabelFollowsTheInventoryUntilItGoesWithItsScene()
    {
        var label = new GameObject("Coins").AddComponent<TextMeshProUGUI>();
        // The hook ties the label to the coin count; the first Run lets it start listening.
        label.gameObject.AddComponent<InventoryHook>().id = GameData.Coin.id;
        Run(0.1f);
        GameData.Coin.AddToInventory(Profile.Inventory, 10);
        Assert.Equal("coin : 10", label.text);

        // After the label's object is destroyed, another 10 coins leave the text at 10, so the
        // destroyed hook no longer updates it.
        UnityEngine.Object.Destroy(label.gameObject);
        Run(0.1f);
        GameData.Coin.AddToInventory(Profile.Inventory, 10);
        Assert.Equal("coin : 10", label.text);
    }

    // The result popup

    [Fact]
    public void ResultPopupGrantsSavesShowsAnimatesAndCloses()
    {
        bool closed = false;
        // Open grants and saves at once, while the window shows only after 3.5 s of frames.
        var popup = ResultScreen.Create();

        // 100 s in first place: 120 XP, which passes level 1, and 5 fame.
        popup.Open(() => closed = true, 100f, 1f);

        Assert.Equal(120, GameData.BattlePass.Count(Profile.Inventory));
        Assert.Equal(5, GameData.Fame.Count(Profile.Inventory));
        Assert.Equal(100, GameData.Coin.Count(Profile.Inventory));
        Assert.False(popup.root.activeSelf);

        Run(3.5f);
        Assert.True(popup.root.activeSelf);
        Assert.Equal("Level 2", popup.levelLabel.text);
        Assert.Equal("Rank 1", popup.rankLabel.text);
        Assert.InRange(popup.experienceMeter.fillAmount, 0.05f, 0.1f);
        Assert.InRange(popup.fameMeter.fillAmount, 0.004f, 0.005f);
        Assert.Equal(1, popup.experienceMeter.transform.childCount);

        // Close calls the callback at once and removes the popup by the next frame; a destroyed
        // Unity object compares false.
        Click(popup.root.transform.Find("Close"));
        Assert.True(closed);
        Run(0.1f);
        Assert.False(popup);

        // Open's grants were saved without any other save call.
        Restart();
        Assert.Equal(120, GameData.BattlePass.Count(Profile.Inventory));
        Assert.Equal(5, GameData.Fame.Count(Profile.Inventory));
        Assert.Equal(100, GameData.Coin.Count(Profile.Inventory));
    }

    [Fact]
    public void ResultPopupGivesEveryLevelPassedAndAFloorOfXpToLowPlacings()
    {
        // 1000 s in first place: 1200 XP, level 4, so the rewards of levels 1 to 3.
        ResultScreen.Create().Open(null, 1000f, 1f);
        Assert.Equal(1200, GameData.BattlePass.Count(Profile.Inventory));
        Assert.Equal(100, GameData.Coin.Count(Profile.Inventory));
        Assert.Equal(1, GameData.Avatars[2].Count(Profile.Inventory));
        Assert.Equal(1, GameData.Vehicles[0].customizations[0].Count(Profile.Inventory));
        // Vehicles[1] is not among the rewards of levels 1 to 3.
        Assert.Equal(0, GameData.Vehicles[1].Count(Profile.Inventory));

        // A low placing counts as 0.2 for XP; 0.5 fame rounds to even, 0.
        ResultScreen.Create().Open(null, 100f, 0.1f);
        // 120 times 0.2 adds 24 XP on top of 1200.
        Assert.Equal(1224, GameData.BattlePass.Count(Profile.Inventory));
        Assert.Equal(5, GameData.Fame.Count(Profile.Inventory));
    }
}
