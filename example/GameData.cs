/*
 * Builds the game's data assets as ScriptableObject instances in code and registers the GameInfo
 * and AssetCollection with the engine's resources. Register runs Build first, which fills the
 * static fields in dependency order: items, vehicles, the battle pass whose levels reward those
 * items, events, quests that listen to the events, the AI personality, then Info and Assets, which
 * gather them all. The menu prefab hook then hangs prefabs on those same objects. The static
 * fields are shared with the menu and arena builders, which read them while scenes are built.
 */
using Finger.Items;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's data assets, built in code in their plainest working form with blank art, and
/// registered with the engine's Resources where the game looks for them: GameInfo.Instance finds
/// the GameInfo, AssetCollection loads the collection, and BattlePass.Current is its
/// "battlepass01". Register builds new assets on every call.
/// </summary>
public static partial class GameData
{
    public static GameInfo Info;
    public static AssetCollection Assets;

    public static ItemAsset Coin;
    public static ItemAsset Fame;
    public static ItemAsset[] Avatars;
    public static VehicleDefinition[] Vehicles;
    public static BattlePass BattlePass;

    public static ScriptableEvent MatchCompleted;
    public static ScriptableEvent MatchWon;
    public static ScriptableEvent CrownReturned;
    public static ScriptableEvent PowerupCollected;
    public static Quest[] Quests;

    public static Personality Personality;

    public static void Register()
    {
        // Build must come first: AddMenuPrefabs reads Coin, Fame, Avatars, Vehicles, BattlePass
        // and Info, which are null until Build fills them.
        Build();

        // The prefabs (reward rows, floaters, vehicles, powerups, shield effect) go into the
        // fields above and into Info here.
        AddMenuPrefabs();
        AddVehiclePrefabs();

        EngineHost.RegisterResource("GameInfo", Info);
        EngineHost.RegisterResource("AssetCollection", Assets);
    }

    /// <summary>
    /// Written in MenuPrefabs.cs.
    /// </summary>
    static partial void AddMenuPrefabs();

    /// <summary>
    /// Written in VehiclePrefabs.cs.
    /// </summary>
    static partial void AddVehiclePrefabs();

    static void Build()
    {
        Coin = Item<ItemAsset>("coin", "Coin", 1000000);
        Fame = Item<ItemAsset>("fame", "Fame", 1000000);

        // For i = 0 to 3 the ids run "avatar01" to "avatar04"; Item sets both name and id to that
        // lowercase id, and the next line renames the asset to "Avatar01" and so on while the id
        // stays lowercase.
        Avatars = new ItemAsset[4];
        for (int i = 0; i < Avatars.Length; i++)
        {
            Avatars[i] = Item<ItemAsset>("avatar0" + (i + 1), "Avatar", 1);
            Avatars[i].name = "Avatar0" + (i + 1);
        }

        // Each vehicle gets one paint made inside Vehicle, so Vehicles[0].customizations[0] below
        // is the "paint01" item.
        Vehicles = new[]
        {
            Vehicle("vehicle01", "Bumper", "paint01"),
            Vehicle("vehicle02", "Rocket", "paint02")
        };

        // The battle pass is itself an item, with menu name "XP" and maxAmount 2500; its levels
        // must be built after Coin, Avatars and Vehicles, which they reward.
        BattlePass = Item<BattlePass>("battlepass01", "XP", 2500);
        BattlePass.levels = new[]
        {
            Level(Coin, 100),
            Level(Avatars[2], 1),
            Level(Vehicles[0].customizations[0], 1),
            Level(Coin, 200),
            Level(Vehicles[1], 1)
        };
        // levelCount is kept equal to the length of the levels array, 5 here.
        BattlePass.levelCount = BattlePass.levels.Length;

        MatchCompleted = Event("MatchCompleted");
        MatchWon = Event("MatchWon");
        CrownReturned = Event("CrownReturned");
        PowerupCollected = Event("PowerupCollected");

        // This quest is built apart from the list so its fail conditions can replace the empty
        // array that Challenge gives every quest.
        var crowns = Challenge("quest_crowns", "Crown keeper", "Return 3 crowns in one match", CrownReturned, 3, BattlePass, 150);
        // Progress starts over at the end of every match.
        crowns.failConditions = new[] { new QuestCondition { Event = MatchCompleted } };

        // Two quests pay the battle pass item (100 and, for crowns, 150) and two pay coins (50 and
        // 30).
        Quests = new[]
        {
            Challenge("quest_matches", "Regular", "Complete 3 matches", MatchCompleted, 3, BattlePass, 100),
            Challenge("quest_win", "Winner", "Win a match", MatchWon, 1, Coin, 50),
            crowns,
            Challenge("quest_powerups", "Collector", "Collect 5 powerups", PowerupCollected, 5, Coin, 30)
        };

        Personality = ScriptableObject.CreateInstance<Personality>();
        Personality.name = "Personality";
        // Wander carries weight 2 and duration 5, Powerup weight 1 and duration 3.
        Personality.behaviours = new[]
        {
            new Personality.WeightedBehaviour { behaviour = Behaviour("Wander", AI.Behaviour.TargetList.Wander, 5f), weight = 2 },
            new Personality.WeightedBehaviour { behaviour = Behaviour("Powerup", AI.Behaviour.TargetList.Powerup, 3f), weight = 1 }
        };

        // Info is built after everything it points at; the first vehicle is the default vehicle
        // and, with the first avatar, a default unlock.
        Info = ScriptableObject.CreateInstance<GameInfo>();
        Info.name = "GameInfo";
        Info.defaultVehicle = Vehicles[0];
        Info.defaultUnlocks = new ItemAsset[] { Vehicles[0], Avatars[0] };
        Info.vehicles = Vehicles;
        Info.avatarAssets = Avatars;
        Info.fameAsset = Fame;
        Info.coinAsset = Coin;
        Info.lockedSprite = new Sprite { name = "Locked" };
        Info.famePerRank = 100;
        // These names match the scenes Program registers, "TagArena" and "FootballArena".
        Info.arenas = new[] { "TagArena", "FootballArena" };
        Info.arenaDuration = 120;
        Info.AIPersonalities = new[] { Personality };
        Info.powerups = new Ability[0];

        // The collection lists each asset once: coin, fame, the four avatars, each vehicle
        // followed by its paint, the battle pass, then the four quests, 15 entries in all.
        Assets = ScriptableObject.CreateInstance<AssetCollection>();
        Assets.name = "AssetCollection";
        Assets.assets = new List<MyAsset> { Coin, Fame };
        Assets.assets.AddRange(Avatars);
        foreach (var vehicle in Vehicles)
        {
            Assets.assets.Add(vehicle);
            Assets.assets.AddRange(vehicle.customizations);
        }
        Assets.assets.Add(BattlePass);
        Assets.assets.AddRange(Quests);
    }

    /// <summary>
    /// Every asset goes through here, so each one's name, id and sprite name all equal the id
    /// given.
    /// </summary>
    static T Item<T>(string id, string menuName, int maxAmount) where T : ItemAsset
    {
        var item = ScriptableObject.CreateInstance<T>();
        item.name = id;
        item.id = id;
        item.menuName = menuName;
        item.maxAmount = maxAmount;
        item.sprite = new Sprite { name = id };
        return item;
    }

    /// <summary>
    /// Both the vehicle and its paint are items with maxAmount 1; the paint is reachable only
    /// through the vehicle's customizations.
    /// </summary>
    static VehicleDefinition Vehicle(string id, string vehicleName, string paintId)
    {
        var vehicle = Item<VehicleDefinition>(id, "Vehicle", 1);
        vehicle.vehicleName = vehicleName;
        vehicle.customizations = new[] { Item<VehicleCustomization>(paintId, "Paint", 1) };
        return vehicle;
    }

    /// <summary>
    /// Each level holds exactly one reward, so rewardCount is fixed at 1 to match the one-element
    /// rewards array.
    /// </summary>
    static BattlePassLevel Level(ItemAsset asset, int amount)
    {
        return new BattlePassLevel
        {
            rewardCount = 1,
            rewards = new[] { new BattleReward { asset = asset, amount = amount } }
        };
    }

    static ScriptableEvent Event(string name)
    {
        var scriptableEvent = ScriptableObject.CreateInstance<ScriptableEvent>();
        scriptableEvent.name = name;
        return scriptableEvent;
    }

    /// <summary>
    /// A quest is an item with menu name "Challenge" and maxAmount 1, with one success condition
    /// and one reward; for example quest_win pairs MatchWon with count 1 and pays 50 Coin.
    /// </summary>
    static Quest Challenge(string id, string header, string description, ScriptableEvent successEvent, int count, ItemAsset reward, int amount)
    {
        var quest = Item<Quest>(id, "Challenge", 1);
        quest.isQuestItem = true;
        quest.header = header;
        quest.description = description;
        quest.successConditions = new[] { new QuestCondition { Event = successEvent, RequiredEventCount = count } };
        quest.failConditions = new QuestCondition[0];
        quest.reward = new[] { new BattleReward { asset = reward, amount = amount } };
        return quest;
    }

    static AI.Behaviour Behaviour(string name, AI.Behaviour.TargetList targets, float duration)
    {
        var behaviour = ScriptableObject.CreateInstance<AI.Behaviour>();
        behaviour.name = name;
        behaviour.targets = targets;
        behaviour.duration = duration;
        return behaviour;
    }
}
