/*
 * Asset holding game-wide settings such as vehicles, avatars, powerups, reward assets, arena names
 * and rank steps. Instance finds the loaded asset. The methods derive values from these fields:
 * lookups by id, arena names taken from the build scene list when none are set, fame-to-rank
 * conversion, and the rewards for a finished match.
 */
using Finger.Items;
using UnityEngine;
using System.Collections.Generic;
using Finger.Profile;
using System.Linq;
using System.IO;
using UnityEngine.SceneManagement;

/// <summary>
/// Stores game configuration data as an asset file.
/// </summary>
[CreateAssetMenu(fileName = "GameInfo")]
public class GameInfo : ScriptableObject 
{
    public VehicleDefinition defaultVehicle;
    public ItemAsset[] defaultUnlocks;

    public VehicleDefinition[] vehicles;

    public int selectedVehicle;

    public FloaterText playerNameFloaterPrefab;

    public FloaterText playerScoreFloaterPrefab;
    public Personality[] AIPersonalities;

    public ItemAsset[] avatarAssets;

    public RewardItem rewardItemVehicle;
    public RewardItem rewardItemVehicleCustomization;
    public Sprite lockedSprite;

    public GameObject shieldEffectPrefab;

    public Ability[] powerups;

    public ItemAsset fameAsset;
    public ItemAsset coinAsset;

    public int famePerRank;

    public string[] arenas;

    public int arenaDuration;
    
    private const float MATCH_XP_PER_SECOND = 1.6f;

    public VehicleDefinition GetVehicleById(string vehicleId)
    {
        if (vehicleId == null || vehicleId.Length == 0)
        {
            return null;
        }
        // First throws InvalidOperationException when no vehicle has this id; only a null or empty
        // id returns null.
        return vehicles.First(x => x.id == vehicleId);
    }

    public string[] Arenas
	{
		get {
            return GetArenas();
        }
	}

    private GameInfo()
    {
        // Unity runs this constructor when it creates the asset object, so instance is set as soon
        // as one is loaded.
        instance = this;
	}

    private static GameInfo instance;

	/// <summary>
	/// Access singleton instance through this property.
	/// </summary>
	public static GameInfo Instance
	{
		get {
			// Unity's object test is also false for a destroyed object, so a lost reference is
			// looked up again among all loaded objects, assets included.
			if (!instance)
            {
                instance = Resources.FindObjectsOfTypeAll<GameInfo>().FirstOrDefault();
            }

			return instance;
		}
	}

    string[] GetArenas()
    {
        if (arenas.Length == 0)
        {
            List<string> list = new List<string>();
            // Starts at build index 1, leaving out the first scene: with scenes Menu, ArenaA and
            // ArenaB it returns ArenaA and ArenaB. The result is cached in arenas.
            for (int i = 1; i < SceneManager.sceneCountInBuildSettings; i++)
            {
                string path = SceneUtility.GetScenePathByBuildIndex(i);
                list.Add(Path.GetFileNameWithoutExtension(path));
            }

            arenas = list.ToArray();
        }

        return arenas;
    }

    public int FameToRank(int fame)
    {
        // With famePerRank 100, 250 fame is rank 3. GetFameRequiredForLevel inverts this, giving
        // 200 for level 3 and 0 for level 1 or below.
        return Mathf.FloorToInt(fame / (float)famePerRank) + 1;
    }

    public int GetFameRequiredForLevel(int level)
    {
        return Mathf.Max(level-1,0) * famePerRank;
    }

    public string GetRandomBotAvatar()
    {
        // Bots draw only from the first half of avatarAssets: with 6 assets the index is 0, 1 or
        // 2.
        int i = Random.Range(0, avatarAssets.Length / 2);
        return avatarAssets[i].id;
    }
    public ItemAsset GetAvatarAsset(string id)
    {
        foreach (ItemAsset asset in avatarAssets)
        {
            if (asset.id == id)
            {
                return asset;
            }
        }

        return null;
    }

    public List<BattleReward> GetMatchRewards(PlayerProfile playerProfile, MatchInfo match)
    {
        // Position 1 of 4 gives quality 1, and position 4 gives 0.25.
        float matchQuality = 1 - (match.GetPlayerPosition(Network.playerId) - 1f) / match.PlayerCount;

        List<BattleReward> rewards = new List<BattleReward>();

        int xpCurrent = BattlePass.Current.Count(playerProfile.Inventory);
        int awardedXP = 0;

        if (xpCurrent < BattlePass.Current.maxAmount)
        {
            // XP uses quality clamped to at least 0.2 and is capped at what remains of the battle
            // pass. Playing 180 seconds and finishing 2nd of 4 gives round(180 × 1.6 × 0.75) =
            // 216.
            awardedXP = Mathf.RoundToInt(match.SessionLength * MATCH_XP_PER_SECOND * Mathf.Clamp(matchQuality, 0.2f, 1f));
            awardedXP = Mathf.Min(awardedXP, BattlePass.Current.maxAmount - xpCurrent);
            rewards.Add(new BattleReward { asset = BattlePass.Current, amount = awardedXP });
        }

        // Fame is not clamped: last of 4 gets round(0.25 × 50) = 12.
        int fameAwarded = Mathf.RoundToInt(matchQuality*50);

        rewards.Add(new BattleReward { asset = fameAsset, amount = fameAwarded });

        // Battle pass level rewards are added only when XP was given, spanning from the last
        // claimed level to the floored level reached with the new XP.
        if (awardedXP > 0)
        {
            int min = BattlePass.Current.GetLastClaimedLevel(playerProfile);
            int max = Mathf.FloorToInt(BattlePass.Current.GetLevel(xpCurrent + awardedXP));


            foreach (BattleReward reward in BattlePass.Current.GetRewards(min-1, max-1))
            {
                rewards.Add(reward);
            }
        }

        return rewards;
    }
}
