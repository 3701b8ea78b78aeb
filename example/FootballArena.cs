using System.Linq;
using TMPro;
using UnityEngine;

/// <summary>
/// The football arena, built in code as the tag arena is: two goals, the spawn points, the HUD
/// and the lobby whose button spawns the car; blank art. The ball and the car are network
/// prefabs, added to the game's list by AddPrefabs.
/// </summary>
public static class FootballArena
{
    public static GameObject Ball;
    public static GameObject Car;

    /// <summary>
    /// Builds the ball and the football car and adds them to the network prefabs; called after
    /// GameData.Register, before the network wakes.
    /// </summary>
    public static void AddPrefabs()
    {
        Ball = EngineHost.NewPrefab("Ball");
        Ball.AddComponent<Football>().kickForce = AnimationCurve.Linear(0, 5, 30, 20);
        var body = VehiclePrefabs.Part(Ball, "Body", typeof(Rigidbody), typeof(BoxCollider), typeof(NetworkBody));
        body.transform.localPosition = Vector3.zero;

        // The driver's car: a vehicle without an ultimate, its body tagged Player so it kicks the ball.
        var car = VehiclePrefabs.Vehicle("FootballCar", null);
        car.body.tag = "Player";
        car.gameObject.AddComponent<PlayerVehicleController>().vehicle = car;
        Car = car.gameObject;

        GameData.NetworkPrefabs = GameData.NetworkPrefabs.Concat(new[] { Ball, Car }).ToArray();
    }

    public static void Build()
    {
        var scene = SceneBuilder.Root("NetworkScene").AddComponent<NetworkScene>();
        TagArena.SpawnPoints(2, 10);
        Goal("RedGoal", 0, new Vector3(0, 1, -30));
        Goal("BlueGoal", 1, new Vector3(0, 1, 30));
        TagArena.CameraRig();

        var canvas = SceneBuilder.Root("Canvas");
        canvas.AddComponent<RectTransform>();
        canvas.AddComponent<Canvas>();
        var hud = SceneBuilder.Node("HUD", canvas.transform);
        var mode = SceneBuilder.Root("FootballGameMode").AddComponent<FootballGameMode>();
        mode.scoreText = SceneBuilder.Label("Score", hud.transform, "");
        mode.messageText = SceneBuilder.Label("Message", hud.transform, "");
        mode.resultText = SceneBuilder.Label("Results", hud.transform, "");
        mode.timerText = SceneBuilder.Label("Timer", hud.transform, "");
        mode.countdownText = SceneBuilder.Label("Countdown", hud.transform, "");
        mode.countdownText.gameObject.SetActive(false);
        mode.pingText = SceneBuilder.Label("Ping", hud.transform, "");
        mode.networkStatsText = SceneBuilder.Label("NetworkStats", hud.transform, "");
        mode.networkStatsText.gameObject.SetActive(false);
        TagArena.LevelSwitch(hud.transform);

        // The lobby: the players' rows, and the button that spawns the car, or after the session
        // starts the next one.
        mode.lobbyRoot = SceneBuilder.Node("Lobby", canvas.transform);
        mode.lobbyRoot.SetActive(false);
        mode.leaderboard = SceneBuilder.Node("Leaderboard", mode.lobbyRoot.transform);
        mode.leaderboardItem = SceneBuilder.UIPrefab("LeaderboardItem");
        SceneBuilder.Child<TextMeshProUGUI>(mode.leaderboardItem, "Text");
        // The button stays shown beside the lobby: the mode relabels it when the session ends.
        var ok = SceneBuilder.Button("Ok", canvas.transform, mode.OkButtonClicked);
        SceneBuilder.Label("Label", ok.transform, "OK");
        mode.okButton = ok.gameObject;

        mode.initializerPrefab = TagArena.InitializerPrefab();
        mode.tagObject = Ball;
        mode.playerPrefab = Car;
        mode.sessionLength = 60;
        // In Local mode the session ends when its join window closes.
        mode.joinWindow = 60;
        scene.RegisterComponent(mode);

        SceneBuilder.ActivateRoots();
    }

    /// <summary>
    /// A goal trigger (tag Target); team is the side that defends it.
    /// </summary>
    static void Goal(string name, int team, Vector3 position)
    {
        var goal = TagArena.Trigger(SceneBuilder.Root(name), position, new Vector3(12, 4, 2));
        goal.tag = "Target";
        goal.AddComponent<GoalZone>().team = team;
    }
}
