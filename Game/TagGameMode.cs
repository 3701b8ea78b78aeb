/*
 * Runs a crown-tag match mode on top of GameModeBase: it registers the networked player prefab
 * factory, spawns and respawns vehicles for the local player and up to two local bots, keeps the
 * crown in play and drives the match clock, overtime and the results screen. Control enters
 * through the Unity callbacks (Awake, Start, Update) and the base-class session callbacks
 * (ConnectedToSession, PlayerLeft, Serialize/Deserialize). SpawnPlayer writes a MatchPlayerInfo as
 * initial state, and the factory registered in Start reads it back on every peer to build the
 * vehicle. The sessionActive flag is shared by most methods: once SessionOver clears it, scoring,
 * messages, bot updates and delayed respawns all stop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Finger;
using Finger.Items;
using Finger.Profile;
using LiteNetLib.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityStandardAssets.Cameras;
using Random = UnityEngine.Random;

public class TagGameMode : GameModeBase
{
    public UnityEvent tagReturnedEvent = new UnityEvent();
    public UnityEvent tagCapturedEvent = new UnityEvent();
    public UnityEvent vehicleTagDestroyEvent = new UnityEvent();

    public GameObject ingameUI;
    public MatchResultScreen matchResultScreenPrefab;
    public TextMeshProUGUI messageText;
    public TextMeshProUGUI timerText;
    public TextMeshProUGUI overtimeText;
    public TextMeshProUGUI infoMessageText;
    public TagIndicator tagIndicator;
    public int scoreForDrop;
    public int scoreForCapture;
    public int scorePerSecond;
    /// <summary>
    /// Seconds handed to the crown as its spawnTime when it is spawned with a timer.
    /// </summary>
    const float crownRespawnTime = 10f;

    const int maxNumBots = 2;
    const float botJoinDelay = 10f;
    /// <summary>
    /// Counts down in Update while bots may join; it starts full so the first bot arrives 10
    /// seconds after bots become allowed.
    /// </summary>
    float botJoinTimer = botJoinDelay;
    /// <summary>
    /// Cleared only by SessionOver when the match really ends; after that, Update returns early and
    /// scores, messages and delayed respawns are ignored.
    /// </summary>
    bool sessionActive = true;

    public GameObject vehicleExplosion;
    public GameObject tagObject;
    public GameObject tagVehicle;

    public GameObject leaderboard;
    public GameObject leaderboardItem;

    private Dictionary<byte, GameObject> matchLeaderboardItems = new Dictionary<byte, GameObject>();

    public Dropdown botMode;

    private Collectible[] collectibles;

    public GameObject actionButton;
    public GameObject ultimateButton;
    public UnityEngine.UI.Image ultimateButtonImage;
    public UnityEngine.UI.Image ultimateButtonIcon;
    public TextMeshProUGUI ultimateProgressText;

    public ScriptableEvent cameraChanged;

    public ScriptableEvent gameOver;

    public AudioMixer mixer;

    private Ability actionButtonItem;
    public UnityEngine.UI.Image powerupIconPrefab;
    private VehicleController taggedVehicle;
    private GameObject[] crownSpawnPoints;

    public static string[] botNames = new string[]
    {
        "Krish", "Duncan", "Emiliano",
        "Elsa", "Willow", "Camila", "Cortez", "Elyse", "Sage", "Denzel",
        "Josh", "Arjun", "Oliver", "George", "Harry", "Jack", "Jacob", "Noah", "Charlie", "Thomas", "Oscar", "William",
        "James", "Henry", "Leo", "Alfie", "Joshua", "Freddie", "Archie", "Ethan", "Isaac", "Alexander", "Joseph",
        "Edward", "Samuel", "Max", "Daniel", "Arthur", "Lucas", "Logan", "Theo", "Harrison", "Benjamin", "Mason",
        "Sebastian", "Finley", "Adam", "Dylan", "Zachary", "Riley", "Teddy", "Theodore", "David", "Toby", "Jake", "Louie",
        "Elijah", "Reuben", "Arlo", "Hugo",
    };

    private Color GetPlayerColor(byte playerId)
    {
        // The first five entries are the normal palette and the last three a darker variant;
        // lookups wrap around all eight.
        Color[] colors = new Color[] {
            // Normal
            Color.HSVToRGB(35.0f / 360.0f, 0.8f, 0.6f),
            Color.HSVToRGB(0, 0.8f, 0.6f),
            Color.HSVToRGB(80.0f / 360.0f, 0.8f, 0.6f),
            Color.HSVToRGB(200.0f / 360.0f, 0.8f, 0.6f),
            Color.HSVToRGB(320.0f / 360.0f, 0.8f, 0.6f),

            // Dim
            Color.HSVToRGB(90.0f / 360.0f, 0.8f, 0.3f),
            Color.HSVToRGB(200.0f / 360.0f, 0.8f, 0.3f),
            Color.HSVToRGB(320.0f / 360.0f, 0.8f, 0.3f),
        };

        // Ids above maxNumPlayers (bots) are folded back into the range. For example, if
        // maxNumPlayers is 4, id 9 becomes 9 % 4 + 2 = 3.
        if (playerId > maxNumPlayers)
            playerId = (byte)((playerId % maxNumPlayers) + 2);

        // Ids 0 and 1 both map to index 0, and the index wraps modulo 8, so id 3 uses entry 2. The
        // factor 2^0.75, about 1.68, brightens the colour, and channels may go above 1.
        return colors[(Math.Max(playerId, (byte)1) - 1) % colors.Length] * Mathf.Pow(2f, 0.75f);
    }

    public static TagGameMode Instance { get; set; }

    public void BotModeChanged()
    {
        // Only a changed value is saved, and saving reloads the active scene so the new setting
        // applies from a fresh start.
        if (PlayerPrefs.GetInt("bots") != botMode.value)
        {
            PlayerPrefs.SetInt("bots", botMode.value);
            SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
        }
    }

    public override void Awake()
    {
        base.Awake();
        // Sets the static accessor that other scripts use; the last TagGameMode to run Awake wins.
        Instance = this;
        // Crown spawn points are cached once here. If none are tagged, GetCrownSpawnPosition falls
        // back to a random player spawn.
        crownSpawnPoints = GameObject.FindGameObjectsWithTag("CrownSpawn");
        // Paired with the RemoveListener in OnDestroy so the shared ScriptableEvent does not keep
        // calling a destroyed mode.
        cameraChanged.Event.AddListener(OnCameraChanged);
    }

    public override void OnDestroy()
    {
        cameraChanged.Event.RemoveListener(OnCameraChanged);
        base.OnDestroy();
    }

    public override void Start()
    {
        float v;
        // Reads the mixer's configured vehicle volume, mutes it, then tweens back to that value
        // over 3 seconds so engines fade in.
        mixer.GetFloat("vehicleVolume", out v);
        mixer.SetFloat("vehicleVolume", -80);
        mixer.DOSetFloat("vehicleVolume", v, 3);

        var powerupParent = GameObject.Find("Powerups");
        // Collectibles stay null when the scene has no "Powerups" object; every later use checks
        // for null.
        collectibles = powerupParent != null ? powerupParent.GetComponentsInChildren<Collectible>() : null;

        UIFadeTransition.Instance.TransitionIn();
        messageText.gameObject.SetActive(false);
        infoMessageText.gameObject.SetActive(false);

        // This factory runs on each peer whenever a "Player" network object is created. It reads
        // the MatchPlayerInfo that SpawnPlayer wrote, so field order must match
        // MatchPlayerInfo.Serialize.
        Network.PlayerPrefabId = Network.Prefabs.RegisterPrefab("Player", (position, rotation, initialState) =>
        {
            // Deserialize player prefab
            var playerInfo = new MatchPlayerInfo();
            playerInfo.Deserialize(initialState);
            // Registers the player in the match before the vehicle lookup, so the player is
            // recorded even if no vehicle gets built.
            match.SetPlayer(playerInfo);

            var vehicleInfo = GameInfo.Instance.GetVehicleById(playerInfo.vehicle);
            // An unknown vehicle id yields null, so no object is created for that player.
            if (vehicleInfo == null)
                return null;

            var player = Instantiate(vehicleInfo.vehiclePrefab, position, rotation);
            player.name = playerInfo.name;

            Debug.Log("Spawn with custom: " + playerInfo.vehicleCustomization);
            var customization = vehicleInfo.GetCustomization(playerInfo.vehicleCustomization);
            if (customization != null)
            {
                // A customization replaces whatever is mounted in the "Chassis" slot with a new
                // instance of its prefab.
                player.GetComponent<AttachmentHandler>().RemoveAllAttachments("Chassis");
                player.GetComponent<AttachmentHandler>().AttachObjectToSlot(Instantiate(customization.prefab), "Chassis");
            }

            // A human player receives input control, and anything else is driven by VehicleAI.
            if (playerInfo.controller == MatchPlayerInfo.ControllerType.Player)
            {
                var playerController = player.gameObject.AddComponent<PlayerVehicleController>();
                playerController.vehicle = player;
            }
            else
            {
                player.gameObject.AddComponent<VehicleAI>();
            }

            return player.gameObject;
        });

        // The return of the crown only matters during overtime: it ends the match 2 seconds later,
        // once.
        tagReturnedEvent.AddListener(() =>
        {
            if (!overtime)
                return;

            // Wait for all tag events
            if (sessionEndScheduled)
                return;

            StartCoroutine(EndSessionAfterDelay(2));
            sessionEndScheduled = true;
        });

        ShowInfoMessage("GOAL: Steal the crown for points");

        base.Start();
    }

    public override void Update()
    {
        base.Update();

        // After the match ends, bots, timers and the HUD stop updating, but base.Update has
        // already run.
        if (!sessionActive)
            return;

        UpdateBots();

        if (overtime)
        {
            // Overtime is measured in Network.Time from overtimeStartTime, unlike the normal
            // clock, which uses Network.SessionTime.
            var diff = Network.Time - overtimeStartTime;
            // When overtime runs out, the match ends 2 seconds later even if the crown is still
            // held.
            if (diff >= maxOvertimeLength)
            {
                if (!sessionEndScheduled)
                {
                    StartCoroutine(EndSessionAfterDelay(2));
                    sessionEndScheduled = true;
                }
            }

            // The overtime label is swapped for a countdown only in the last 10 seconds. For
            // example, with 3.4 s left this shows "00:03".
            if (maxOvertimeLength - diff < 10)
            {
                TimeSpan time = TimeSpan.FromSeconds(Mathf.Max(maxOvertimeLength - diff, 0));
                timerText.text = time.Minutes.ToString("00") + ":" + time.Seconds.ToString("00");
                timerText.gameObject.SetActive(true);
                overtimeText.gameObject.SetActive(false);
            }
        }
        else if (sessionEndTime > 0)
        {
            TimeSpan time = TimeSpan.FromSeconds(Mathf.Max(sessionEndTime - Network.SessionTime, 0));
            timerText.text = time.Minutes.ToString("00") + ":" + time.Seconds.ToString("00");

            // While not in overtime, this calls SessionOver when time is up. That call either
            // starts overtime, which diverts later frames to the branch above, or clears
            // sessionActive.
            if (sessionActive && Network.SessionTime >= sessionEndTime)
                SessionOver();
        }

        // Update player abilities
        var localPlayerObject = Network.Scene.LocalPlayer;
        if (localPlayerObject)
        {
            var localPlayer = localPlayerObject.GetComponent<Hero>();
            if (localPlayer != null)
            {
                // The powerup icon is rebuilt only when the held powerup changes; actionButtonItem
                // remembers the last one shown.
                if (localPlayer.powerup.component != actionButtonItem)
                {
                    var btn = actionButton.transform.parent;

                    // The previous icon is found by the name "Icon" given below, so the two names
                    // must stay in step.
                    var oldIcon = btn.Find("Icon");
                    if (oldIcon != null)
                        GameObject.Destroy(oldIcon.gameObject);

                    if (localPlayer.powerup.component)
                    {
                        var icon = Instantiate(powerupIconPrefab, btn);
                        icon.sprite = localPlayer.powerup.component.icon;
                        icon.name = "Icon";
                    }

                    actionButtonItem = localPlayer.powerup.component;
                }

                if (localPlayer.ultimate != null)
                {
                    // On the first frame with an ultimate, the button is only shown and greyed
                    // out. Progress is drawn from the next frame on.
                    if (!ultimateButton.activeSelf)
                    {
                        ultimateButton.SetActive(true);
                        ultimateButtonIcon.sprite = localPlayer.ultimate.icon;
                        ultimateButton.GetComponent<Image>().color = new Color(0.6f, 0.6f, 0.6f);
                    }
                    else
                    {
                        // The fill is the inverse of the phase while the text shows the phase
                        // itself. For example, a phase of 0.37 gives a fill of 0.63 and the text
                        // "37%".
                        ultimateButtonImage.fillAmount = Mathf.Clamp01(1 - localPlayer.ultimate.cooldownPhase);
                        ultimateProgressText.text = Math.Truncate(100 * localPlayer.ultimate.cooldownPhase) + "%";

                        // At a full phase the button tweens to white, and at zero it snaps back to
                        // grey. Values in between leave the colour unchanged.
                        if (localPlayer.ultimate.cooldownPhase >= 1)
                            ultimateButton.GetComponent<Image>().DOColor(new Color(1, 1, 1), 0.3f);
                        else if (localPlayer.ultimate.cooldownPhase <= 0)
                            ultimateButton.GetComponent<Image>().color = new Color(0.6f, 0.6f, 0.6f);
                    }
                }
            }
        }

        // Records where the crown last touched the ground: the carrier's last grounded position,
        // or else the crown object's own position.
        if (tagIndicator != null && tagIndicator.target != null)
        {
            taggedVehicle = tagIndicator.target.GetComponent<VehicleController>();
            if (taggedVehicle != null)
                lastTagGroundPosition = taggedVehicle.lastGroundPosition;
            else
                lastTagGroundPosition = tagIndicator.target.transform.position;
        }
    }

    [NonSerialized] public Vector3 lastGroundPosition;
    [NonSerialized] public Vector3 lastTagGroundPosition;

    void OnCameraChanged(int arg0)
    {
        UpdateCameraTarget();
    }

    /// <summary>
    /// Only fills camera targets that are still empty, so an existing target is never replaced. The
    /// method returns early when there is no local player, main camera or VehicleController.
    /// </summary>
    void UpdateCameraTarget()
    {
        var scenePlayer = Network.Scene.LocalPlayer;
        if (scenePlayer == null)
            return;

        if (Camera.main == null)
            return;

        var playerController = scenePlayer.GetComponent<VehicleController>();
        if (playerController == null)
            return;

        var autoCam = Camera.main.GetComponentInParent<AutoCam>();
        if (autoCam != null)
        {
            if (autoCam.Target == null && scenePlayer != null)
            {
                var bodySync = scenePlayer.GetComponentInChildren<NetworkBody>();
                if (bodySync != null)
                    autoCam.SetTarget(bodySync.transform);
            }
        }

        var followBody = Camera.main.GetComponentInParent<FollowBody>();
        if (followBody != null)
        {
            if (followBody.targetBody == null && scenePlayer != null && playerController != null)
            {
                followBody.targetBody = playerController.body;
                followBody.targetTransform = playerController.bodySyncTransform;
            }
        }
    }
    
    /// <summary>
    /// Waits in unscaled time, so a slowed time scale does not delay the respawn. If the match has
    /// ended in the meantime, the player is not spawned.
    /// </summary>
    IEnumerator RespawnLocalPlayer(MatchPlayerInfo player, Vector3 spawnPosition, Quaternion spawnRotation, float delay)
    {
        yield return new WaitForSecondsRealtime(delay);

        if (!sessionActive)
            yield break;

        SpawnPlayer(player, spawnPosition, spawnRotation);
    }

    void SpawnPlayer(MatchPlayerInfo player, Vector3 position, Quaternion rotation)
    {
        // The writer callback stores the full MatchPlayerInfo as the object's initial state, which
        // the factory registered in Start reads back on every peer.
        var spawnedPlayer = Network.Scene.Instantiate(player.playerId, Network.PlayerPrefabId, position, rotation, null, 0, null, (writer) =>
        {
            player.Serialize(writer);
        });

        // Only the local player's own vehicle triggers the camera setup; bots and remote players
        // do not.
        if (player.playerId == Network.playerId)
        {
            var cameraTarget = spawnedPlayer.GetComponentInChildren<CameraSeeThroughTarget>();
            if (cameraTarget != null)
                cameraTarget.OnTargetHidden();
            UpdateCameraTarget();
        }
    }

    /// <summary>
    /// Despite its name, this returns a random scene spawn position with identity rotation and does
    /// not look at the crown.
    /// </summary>
    void GetSpawnPointNearTag(out Vector3 spawnPosition, out Quaternion spawnRotation)
    {
        spawnPosition = Network.Scene.GetRandomSpawnPosition();
        spawnRotation = Quaternion.identity;
    }

    /// <summary>
    /// Does nothing unless the player id maps to a live object. The explosion is tinted with the
    /// player's colour, and the object is destroyed and the player slot cleared at the end.
    /// </summary>
    public void DestroyLocalPlayer(byte playerId, Vector3 hitDir, GameObject spawnPoint, bool allowRespawn, bool spawnTagIfDropped)
    {
        GameObject netPlayer;
        if (Network.Scene.Players.TryGetValue(playerId, out netPlayer) && netPlayer != null)
        {
            var playerInfo = match.GetPlayer(playerId);
            var rigidbody = netPlayer.GetComponentInChildren<Rigidbody>();

            if (vehicleExplosion != null)
            {
                var explosion = Network.Scene.Instantiate(Network.playerId, vehicleExplosion, rigidbody.position, Quaternion.identity);
                var ps = explosion.GetComponentInChildren<ParticleSystemRenderer>();
                ps.material.color = playerInfo.color;
            }

            if (allowRespawn)
            {
                Vector3 spawnPosition;
                Quaternion spawnRotation;
                // An explicit spawn point supplies both position and rotation; otherwise a random
                // spawn position is used.
                if (spawnPoint)
                {
                    spawnPosition = spawnPoint.transform.position;
                    spawnRotation = spawnPoint.transform.rotation;
                }
                else
                {
                    GetSpawnPointNearTag(out spawnPosition, out spawnRotation);
                }

                // Respawn happens 2 real-time seconds later through RespawnLocalPlayer and is
                // skipped if the match has ended by then.
                StartCoroutine(RespawnLocalPlayer(playerInfo, spawnPosition, spawnRotation, 2));
            }

            // A destroyed carrier of the crown drops it: a new crown appears at a crown spawn
            // point with the respawn timer set.
            if (spawnTagIfDropped && netPlayer.GetComponentInChildren<VehicleTag>() != null)
            {
                SpawnTagObject(GetCrownSpawnPosition(), true);
            }

            Network.Scene.DestroyNetworkObject(netPlayer);
            Network.Scene.SetPlayerObject(playerId, null);
        }
    }

    public Vector3 GetCrownSpawnPosition()
    {
        if (crownSpawnPoints != null && crownSpawnPoints.Length > 0)
            return crownSpawnPoints[Random.Range(0, crownSpawnPoints.Length)].transform.position;

        return Network.Scene.GetRandomSpawnPosition();
    }

    /// <summary>
    /// Scores are ignored once the match has ended. Setting every bit of networkBitsDirty flags the
    /// mode's state as changed after a score update.
    /// </summary>
    public void AddScore(byte playerId, int score)
    {
        if (!sessionActive)
            return;

        match.AddPlayerScore(playerId, score);
        networkBitsDirty = 0xff;
    }

    public void ShowMessage(string text)
    {
        if (!sessionActive)
            return;

        // Completing any running tweens first makes a new message start from a settled state
        // rather than mixing with an unfinished fade or punch.
        messageText.DOComplete();
        messageText.transform.DOComplete();

        messageText.DOFade(1, 0.3f);
        messageText.gameObject.SetActive(true);
        messageText.text = text;

        messageText.transform
            .DOPunchScale(Vector3.one * 0.1f, 0.5f, 10, 1)
            .SetRelative()
            .OnComplete(() =>
            {
                // The text stays visible 1 second after the punch, then fades out and is
                // deactivated.
                messageText.DOFade(0, 0.3f).SetDelay(1.0f).OnComplete(() => { messageText.gameObject.SetActive(false); });
            });

        messageText.transform
            .DOBlendablePunchRotation(Vector3.one * 5, 0.5f, 10, 1);
    }

    /// <summary>
    /// Works like ShowMessage but keeps the text for 10 seconds and still runs after the match has
    /// ended.
    /// </summary>
    public void ShowInfoMessage(string text)
    {
        infoMessageText.DOComplete();
        infoMessageText.transform.DOComplete();

        infoMessageText.DOFade(1, 0.3f);
        infoMessageText.gameObject.SetActive(true);
        infoMessageText.text = text;

        infoMessageText.transform
            .DOPunchScale(Vector3.one * 0.1f, 0.5f, 10, 1)
            .SetRelative()
            .OnComplete(() =>
            {
                infoMessageText.DOFade(0, 0.3f).SetDelay(10f).OnComplete(() => { infoMessageText.gameObject.SetActive(false); });
            });
    }

    /// <summary>
    /// Absolute end time on the session clock; 0 means not yet connected.
    /// </summary>
    int sessionEndTime;

    protected override void ConnectedToSession(bool connected, byte[] players)
    {
        Debug.Log($"Connected to session with {players.Length} players");

        Analytics.Instance.LevelStarted(SceneManager.GetActiveScene().name, players.Length);

        match.SessionLength = sessionLength;
        owner = Network.playerId;

        // The end time is fixed from the session's creation time, so a peer that joins late sees
        // the same deadline as the others.
        sessionEndTime = Network.SessionCreateTime + sessionLength;

        // A client that is alone in the session creates the crown and takes ownership of all
        // collectibles; clients that join later rely on what already exists.
        if (players.Length == 1)
        {
            SpawnTagObject(GetCrownSpawnPosition(), true);

            if (collectibles != null)
            {
                foreach (var collectible in collectibles)
                    collectible.Initialize(owner);
            }
        }

        UpdateLocalMatchPlayer();

        // The local vehicle is spawned only if none exists yet for this client.
        if (Network.Scene.LocalPlayer == null)
        {
            Vector3 spawnPosition;
            Quaternion spawnRotation;
            GetSpawnPointNearTag(out spawnPosition, out spawnRotation);

            SpawnPlayer(match.LocalPlayer, spawnPosition, spawnRotation);
        }
    }

    void SpawnBot(int i)
    {
        // Bot ids are placed in a block per controlling player. For example, with maxNumPlayers of
        // 4 and player id 0, bots get ids 4 and 5.
        byte botPlayerId = (byte)((Network.playerId + 1) * maxNumPlayers + i);

        // The vehicle choice depends only on session time and bot id, so every peer picks the same
        // vehicle for a given bot.
        var vehicle = GameInfo.Instance.vehicles[GetBotVehicle(botPlayerId)];

        var player = new MatchPlayerInfo
        {
            playerId = botPlayerId,
            name = botNames[Random.Range(0, botNames.Length)],
            avatar = GameInfo.Instance.GetRandomBotAvatar(),
            vehicle = vehicle.id,
            color = GetPlayerColor(botPlayerId),
            controller = MatchPlayerInfo.ControllerType.Bot,
            controllerPlayerId = Network.playerId,
            vehicleCustomization = vehicle.GetRandomCustomization()
        };

        // Registering the bot with the network before spawning lets its id appear in
        // Network.LocalBotPlayers, which Serialize and SessionOver iterate.
        Network.AddLocalBot(player.playerId);

        Vector3 spawnPosition = Network.Scene.GetPlayerSpawnPosition(player.playerId);
        SpawnPlayer(player, spawnPosition, Quaternion.identity);
    }

    void UpdateBots()
    {
        // Only the first player adds bots, only while exactly one human is in the match, and only
        // up to maxNumBots.
        if (!Network.IsFirstPlayer(Network.playerId))
            return;

        if (match.HumanPlayerCount != 1)
            return;

        if (match.BotPlayerCount >= maxNumBots)
            return;

        botJoinTimer -= Time.deltaTime;
        if (botJoinTimer <= 0)
        {
            // The current bot count is used as the next index, so successive bots get consecutive
            // ids.
            SpawnBot(Network.LocalBotPlayers.Length);
            botJoinTimer = botJoinDelay;
        }
    }

    void UpdateLocalMatchPlayer()
    {
        // Rebuilds the local MatchPlayerInfo from the saved profile's name, avatar, selected
        // vehicle and customization.
        VehicleStatus vehicleStatus = PlayerProfile.local.SelectedVehicle;

        match.LocalPlayer = new MatchPlayerInfo
        {
            playerId = Network.playerId,
            name = PlayerProfile.local.Name,
            avatar = PlayerProfile.local.currentAvatarId,
            vehicle = vehicleStatus.Id,
            vehicleCustomization = vehicleStatus.SelectedCustomizationId,
            color = GetPlayerColor(Network.playerId),
            controller = MatchPlayerInfo.ControllerType.Player,
            controllerPlayerId = Network.playerId,
        };
    }

    int GetBotVehicle(byte botPlayerId)
    {
        // For example, a session created at 100 with bot id 9 and 5 vehicles gives 109 % 5 = 4.
        return (Network.SessionCreateTime + botPlayerId) % GameInfo.Instance.vehicles.Length;
    }

    public void SpawnTagObject(Vector3 position, bool respawnWithTimer)
    {
        // No crown is spawned during overtime, so once a carrier loses the crown in overtime it
        // does not come back.
        if (overtime)
            return;

        Network.Scene.Instantiate(Network.playerId, tagObject, position, Quaternion.identity, null, 1, (crown) =>
        {
            // A crown spawned with the timer gets a spawnTime of 10 seconds; otherwise it gets 0.
            crown.GetComponent<VehicleTag>().spawnTime = respawnWithTimer ? crownRespawnTime : 0;
        });
    }

    /// <summary>
    /// Overtime is needed only while some player object carries the crown as a child.
    /// </summary>
    protected override bool NeedsOvertime()
    {
        foreach (var player in Network.Scene.Players)
        {
            var playerObject = player.Value;
            if (playerObject == null)
                continue;

            if (playerObject.GetComponentInChildren<VehicleTag>() != null)
                return true;
        }

        return false;
    }

    protected override void OvertimeStarted()
    {
        ShowMessage("Overtime!");

        timerText.gameObject.SetActive(false);
        overtimeText.gameObject.SetActive(true);
    }

    protected override void SessionReady()
    {
    }

    void SessionOver()
    {
        // The first expiry starts overtime when the crown is held, overtime is allowed and it is
        // not already running; any later call ends the match.
        if (NeedsOvertime() && maxOvertimeLength > 0 && !overtime)
        {
            overtime = true;
            overtimeStartTime = Network.Time;
            OvertimeStarted();
            return;
        }

        ShowMessage("Match Over!");

        sessionActive = false;

        // All local bots are destroyed without respawn or crown drop, and then removed from the
        // network's bot list.
        foreach (var playerId in Network.LocalBotPlayers)
        {
            Debug.Log("Destroy bot: " + playerId);

            DestroyLocalPlayer(playerId, Camera.main.transform.forward, null, false, false);
            Network.RemoveLocalBot(playerId);
        }

        DestroyLocalPlayer(Network.playerId, Camera.main.transform.forward, null, false, false);

        StartCoroutine(ShowResults(3));
    }

    bool sessionEndScheduled = false;

    public IEnumerator ShowResults(float delay)
    {
        // Analytics and the profile's match and win counters are updated right away, before the
        // delay, using the final position and score.
        Analytics.Instance.LevelCompleted(
            SceneManager.GetActiveScene().name,
            match.PlayerCount,
            match.HumanPlayerCount,
            PlayerProfile.local.SelectedVehicle.Definition.vehicleName,
            BattlePass.Current.GetPlayerLevelInt(PlayerProfile.local),
            smoothPing,
            match.GetPlayerPosition(Network.playerId),
            match.LocalPlayer.score);

        PlayerProfile.local.matchesCompleted++;
        if (match.GetPlayerPosition(Network.playerId) == 1)
            PlayerProfile.local.matchesWon++;

        // Waits in real time so the results still appear if the time scale changes.
        yield return new WaitForSecondsRealtime(delay);

        ingameUI.SetActive(false);

        var matchResults = Instantiate(matchResultScreenPrefab, ingameUI.transform.parent);
        matchResults.playerProfile = PlayerProfile.local;
        matchResults.match = match;
        matchResults.OnDialogClosed.AddListener(() =>
        {
            // Closing the results dialog fades the screen out and then loads the main menu.
            UIFadeTransition.Instance.TransitionOut().OnComplete(() =>
            {
                FindObjectOfType<LevelLoader>().GotoMainMenu();
            });
        });
    }

    protected override void PlayerJoined(byte playerId, GameObject player, bool isNewPlayer)
    {
        Debug.Log($"Player joined: {playerId}");
    }

    protected override void PlayerLeft(byte playerId, GameObject player)
    {
        Debug.Log($"Player left: {playerId}");

        // Only the first player repairs shared state: it respawns a crown carried by the leaver,
        // or creates one when a lone human remains and none exists, and then takes ownership of
        // the collectibles.
        if (Network.IsFirstPlayer(Network.playerId))
        {
            if (player != null && player.GetComponentInChildren<VehicleTag>() != null)
            {
                Debug.Log($"Player left with tag, respawning");
                SpawnTagObject(GetCrownSpawnPosition(), false);
            }
            else if (match.HumanPlayerCount == 1)
            {
                Debug.Log($"All human players left");

                // Check if there is a tag already in scene
                if (FindObjectOfType<VehicleTag>() == null)
                {
                    SpawnTagObject(GetCrownSpawnPosition(), false);
                    Debug.Log($"Respawning tag");
                }
            }

            if (collectibles != null)
            {
                foreach (var collectible in collectibles)
                    collectible.Initialize(Network.playerId);
            }
        }

        // With one human left, the bot countdown restarts so that bots rejoin 10 seconds later.
        if (match.HumanPlayerCount == 1)
        {
            botJoinTimer = botJoinDelay;
        }

        if (sessionActive)
        {
            match.RemovePlayer(playerId);

            // Destroy bots that depend on player
            var botIds = new List<byte>();
            // Bot ids are gathered first and destroyed in a second loop, so the Players dictionary
            // is not changed while its keys are being enumerated.
            foreach (var p in Network.Scene.Players.Keys)
            {
                var result = match.GetPlayer(p);
                // Only live bots controlled by the departing player are removed; bots of other
                // players remain.
                if (result != null && Network.Scene.Players[p] != null && result.controller == MatchPlayerInfo.ControllerType.Bot && result.controllerPlayerId == playerId)
                {
                    botIds.Add(p);
                }
            }

            foreach (var p in botIds)
            {
                Debug.Log($"Bot player {p} controller left, destroying bot");
                Network.Scene.DestroyNetworkObject(Network.Scene.Players[p]);
                Network.Scene.SetPlayerObject(p, null);
                match.RemovePlayer(p);
            }
        }
    }

    public override void Serialize(NetDataWriter writer)
    {
        // Wire format: the bot count as a byte, the local player's score as an int, then a byte id
        // and int score for each local bot. Deserialize reads the same sequence.
        var botCount = (byte)Network.LocalBotPlayers.Length;
        writer.Put(botCount);

        writer.Put(match.LocalPlayer != null ? match.LocalPlayer.score : 0);

        foreach (var botPlayerId in Network.LocalBotPlayers)
        {
            writer.Put(botPlayerId);
            writer.Put(match.GetPlayer(botPlayerId) != null ? match.GetPlayer(botPlayerId).score : 0);
        }
    }

    public override void Deserialize(NetDataReader reader, byte sender)
    {
        var senderPlayer = match.GetPlayer(sender);

        // The count and score are read even when the sender is unknown, so the reader stays
        // aligned with the bot entries that follow.
        var senderBotPlayerCount = reader.GetByte();
        var score = reader.GetInt();
        if (senderPlayer != null)
        {
            match.SetPlayerScore(senderPlayer, score);
        }

        for (var i = 0; i < senderBotPlayerCount; i++)
        {
            var playerId = reader.GetByte();
            var botScore = reader.GetInt();

            var botPlayer = match.GetPlayer(playerId);
            // A bot score is accepted only from the peer listed as that bot's controller, so no
            // peer can overwrite another peer's bots.
            if (botPlayer != null && botPlayer.controller == MatchPlayerInfo.ControllerType.Bot && botPlayer.controllerPlayerId == sender)
            {
                match.SetPlayerScore(botPlayer, botScore);
            }
        }
    }

    string FormatResultText(int pos, byte player, string playerName, string result)
    {
        // Produces TextMeshPro rich text: the rank and name tinted with the player's colour,
        // tab-separated from the result and kept on one line by nobr.
        string hexColor = ColorUtility.ToHtmlStringRGB(GetPlayerColor(player));
        return $"<nobr><color=#{hexColor}>{pos}.<space=1em>{playerName}\t\t{result}</color></nobr>";
    }

    string FormatResultValue(int result)
    {
        // Appends the character U+E000 to the number.
        return result.ToString() + "\uE000";
    }

    IEnumerator EndSessionAfterDelay(float delay)
    {
        // Unlike the other waits in this class, this one uses scaled time, so a changed time scale
        // stretches or shortens it.
        yield return new WaitForSeconds(delay);
        SessionOver();
    }
}
