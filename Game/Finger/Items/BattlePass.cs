/*
 * Defines a battle pass item whose inventory amount serves as the player's experience. A
 * square-root curve turns that experience into levels, and the rewards of a range of levels are
 * merged for claiming. Level queries read the pass's own entry from a profile's inventory by the
 * asset id. Adding to an inventory stores a BattlePassItemToken, so the last claimed level can be
 * read back. BattleReward pairs an item asset with an amount and hands itself to that asset's
 * AddToInventory, so each reward type picks its own token.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

using Finger.Profile;

namespace Finger.Items
{
    [CreateAssetMenu(menuName = "Inventory/BattlePass")]
    public class BattlePass : ItemAsset
    {
        public int levelCount;

        public BattlePassLevel[] levels;

        /// <summary>
        /// Looks the pass up by type through AssetCollection with a fixed id, and runs the lookup
        /// again on every read.
        /// </summary>
        public static BattlePass Current => AssetCollection.FindAssetByType<BattlePass>("battlepass01");

        /// <summary>
        /// Experience is the amount in the pass's own inventory entry, or 0 when the player holds
        /// none.
        /// </summary>
        public float GetPlayerExperience(PlayerProfile myProfile)
        {
            IItem entry = myProfile.Inventory.GetItem(id);

            return entry != null ? entry.Amount : 0f;
        }

        /// <summary>
        /// Overrides the base to add a BattlePassItemToken rather than a plain token, so
        /// GetLastClaimedLevel can find ClaimedLevel on the stored entry.
        /// </summary>
        public override void AddToInventory(Inventory inventory, int amount)
        {
            Debug.Log("Added " + amount + " " + id + " to local player inventory");

            var token = new BattlePassItemToken
            {
                SerializedType = typeof(BattlePassItemToken).FullName,
                Id = id,
                Amount = amount
            };

            inventory.Add(token, stackSize, maxAmount);
        }

        public int GetPlayerLevelInt(PlayerProfile myProfile)
        {
            return Mathf.FloorToInt(GetPlayerLevel(myProfile));
        }

        /// <summary>
        /// Level grows with the square root of experience: 400 gives sqrt(400) / 10 + 1 = 3.0, 0
        /// gives 1, and no entry also gives 1.
        /// </summary>
        public float GetPlayerLevel(PlayerProfile myProfile)
        {
            IItem entry = myProfile.Inventory.GetItem(id);

            return entry != null ? Mathf.Sqrt(entry.Amount) / 10f + 1f : 1f;
        }

        public int GetLastClaimedLevel(PlayerProfile myProfile)
        {
            IItem entry = myProfile.Inventory.GetItem(id);

            // Returns 0 when the entry is missing or was stored as another item type.
            if (entry != null && entry is BattlePassItemToken token)
            {
                return token.ClaimedLevel;
            }

            return 0;
        }

        public float GetLevel(float experience)
        {
            return Mathf.Sqrt(experience) / 10f + 1f;
        }

        /// <summary>
        /// The inverse of GetLevel, rounded up: level 3 needs ((3 - 1) * 10)^2 = 400, and levels 1
        /// and below need 0.
        /// </summary>
        public int GetRequiredExperience(int level)
        {
            return Mathf.CeilToInt(Mathf.Pow(Mathf.Max(level - 1f, 0f) * 10f,2f));
        }

        /// <summary>
        /// Both ends are clamped and then used as zero-based, end-exclusive indices into levels, so
        /// (0, 2) covers the first two entries, and an empty or reversed range yields an empty
        /// list. Rewards that share an asset id are merged into a new BattleReward with summed
        /// amounts, for example 50 and 30 of one asset give 80, and the level data is left
        /// untouched.
        /// </summary>
        public List<BattleReward> GetRewards(int startLevel, int endLevel)
        {
            startLevel = Mathf.Clamp(startLevel, 0, levels.Length);
            endLevel = Mathf.Clamp(endLevel, 0, levels.Length);

            var rewardsDict = new Dictionary<string, BattleReward>();

            for (int i = startLevel; i < endLevel; i++)
            {
                foreach (var reward in levels[i].rewards)
                {
                    if (rewardsDict.ContainsKey(reward.asset.id))
                    {
                        rewardsDict[reward.asset.id].amount += reward.amount;
                        continue;
                    }

                    rewardsDict.Add(reward.asset.id, new BattleReward
                    {
                        asset = reward.asset,
                        amount = reward.amount
                    });
                }
            }

            return rewardsDict.Values.ToList();
        }

        /// <summary>
        /// Counts how often each asset appears across all levels and sums its amounts, keyed by
        /// asset name with every name containing "Avatar" merged into one bucket, then logs both
        /// tables.
        /// </summary>
        public void Analyze()
        {
            var count = new Dictionary<string, int>();

            var amounts = new Dictionary<string, int>();

            foreach (var level in levels)
            {
                foreach (var reward in level.rewards)
                {
                    string key = reward.asset.name;

                    if (key.Contains("Avatar"))
                    {
                        key = "Avatar";
                    }

                    if (count.ContainsKey(key))
                    {
                        count[key]++;
                    }
                    else
                    {
                        count[key] = 1;
                    }

                    if (amounts.ContainsKey(key))
                    {
                        amounts[key] += reward.amount;
                    }
                    else
                    {
                        amounts[key] = reward.amount;
                    }
                }
            }

            Debug.Log("BattlePass reward counts");
            foreach (var entry in count)
            {
                Debug.Log("  " + entry.Key + ": " + entry.Value);
            }

            Debug.Log("BattlePass reward amounts");
            foreach (var entry in amounts)
            {
                Debug.Log("  " + entry.Key + ": " + entry.Value);
            }
        }
    }

    [System.Serializable]
    public class BattlePassLevel
    {
        public int rewardCount;

        public BattleReward[] rewards;
    }

    [System.Serializable]
    public class BattleReward
    {
        public ItemAsset asset;

        public int amount;

        public void AddToInventory(Inventory inventory)
        {
            asset.AddToInventory(inventory, amount);
        }
    }

}
