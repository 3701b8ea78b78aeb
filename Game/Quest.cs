/*
 * Quest asset holding header and description text, success and fail conditions, and rewards. All
 * gathers every Quest through AssetCollection on first use and caches the list. GetQuests maps a
 * profile's QuestTokens back to their assets, and GetRandom picks a quest the profile does not
 * hold. Adding a quest to an inventory creates a fresh QuestToken for it.
 */
using Finger.Items;
using Finger.Profile;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Inventory/Quest")]
public class Quest : ItemAsset
{
    public string header;
    public string description;
    public QuestCondition[] successConditions;
    public QuestCondition[] failConditions;
    public BattleReward[] reward;

    private static List<Quest> _quests;
    public static List<Quest> All
    {
        get
        {
            if (_quests == null)
                _quests = AssetCollection.FindAssetsByType<Quest>();
            return _quests;
        }
    }

    public override void AddToInventory(Inventory inventory, int amount)
    {
        var questItem = QuestToken.Create(this);
        // Adds a new zero-progress token, using stackSize and maxAmount from the asset.
        inventory.Add(questItem, stackSize, maxAmount);
    }

    public override void SubtractFromInventory(Inventory inventory, int amount)
    {
        inventory.Subtract(id, amount);
    }

    public static List<Quest> GetQuests(PlayerProfile targetProfile)
    {
        var retrievedQuests = new List<Quest>();
        foreach (var item in targetProfile.Inventory.GetItems<QuestToken>())
        {
            retrievedQuests.Add(AssetCollection.FindAssetByType<Quest>(item.Id));
        }

        foreach (var quest in retrievedQuests)
        {
            Debug.Log("Player has " + quest.name);
        }

        return retrievedQuests;
    }

    /// <summary>
    /// Draws All.Count times at random, with repeats allowed, and returns the first quest the
    /// inventory does not hold. It can return null even when an unheld quest exists: with 3 quests
    /// and 2 held, each of the 3 draws finds the free one only 1 time in 3.
    /// </summary>
    public static Quest GetRandom(PlayerProfile profile)
    {
        for(int i = 0; i < All.Count; ++i)
        {
            var quest = All[UnityEngine.Random.Range(0, All.Count)];
            if (quest.Count(profile.Inventory) <= 0)
            {
                return quest;
            }
        }

        return null;
    }
}

[System.Serializable]
public class QuestCondition
{
    public ScriptableEvent Event;
    /// <summary>
    /// How many times Event must fire for a success condition to be complete. QuestToken adds these
    /// up for MaxProgress.
    /// </summary>
    public int RequiredEventCount = 1;
    public bool CountsAsProgress = true;
}
