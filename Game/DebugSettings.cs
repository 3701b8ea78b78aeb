/*
 * Debug menu actions, switched off at start in non-debug builds. Most methods change the local
 * PlayerProfile through its inventory and report the result with ShowInfoText, which goes to the
 * MenuManager above this object. The others clear the profile and quit, save the profile, add XP,
 * or disconnect network links.
 */
using Finger.Profile;
using UnityEngine;

public class DebugSettings : MonoBehaviour
{
    void Start()
    {
        if (!Debug.isDebugBuild)
            gameObject.SetActive(false);
    }

    void Update()
    {
    }

    private void ShowInfoText(string text)
    {
        // Needs a MenuManager on this object or on one of its ancestors.
        transform.GetComponentInParent<MenuManager>().ShowInfoText(text);
    }

    public void ResetProfile()
    {
        PlayerProfile.ClearAll();
        Application.Quit();
    }

    public void SaveProfile()
    {
        PlayerProfile.Save(null);
    }

    public void UnlockAvatars()
    {
        for (int i = 0; i < GameInfo.Instance.avatarAssets.Length; i++)
        {
            if (!PlayerProfile.local.Inventory.HasItem(GameInfo.Instance.avatarAssets[i].id))
            {
                GameInfo.Instance.avatarAssets[i].AddToInventory(PlayerProfile.local.Inventory, 1);
            }
        }
        // The message reports the total number of avatar assets, including ones already owned.
        ShowInfoText(GameInfo.Instance.avatarAssets.Length + " avatars unlocked");
    }

    public void UnlockPaints()
    {
        int count = 0;
        foreach (var vehicle in GameInfo.Instance.vehicles)
        {
            foreach (var paint in vehicle.customizations)
            {
                if (!PlayerProfile.local.Inventory.HasItem(paint.id))
                {
                    paint.AddToInventory(PlayerProfile.local.Inventory, 1);
                }
                // Counts every paint, whether or not it was already owned.
                count++;
            }
        }
        ShowInfoText(count + " paints unlocked");
    }

    public void UnlockVehicles()
    {
        foreach (var vehicle in GameInfo.Instance.vehicles)
        {
            if (!PlayerProfile.local.Inventory.HasItem(vehicle.id))
            {
                vehicle.AddToInventory(PlayerProfile.local.Inventory, 1);
            }
        }
        ShowInfoText(GameInfo.Instance.vehicles.Length + " vehicles unlocked");
    }

    public void AddXP(int amount)
    {
        // Unlike ShowInfoText, this finds any MenuManager in the scene, not one above this object.
        GameObject.FindObjectOfType<MenuManager>().rewardView.AddXP(PlayerProfile.local, amount);
    }

    public void DisconnectServerLink()
    {
        Debug.Log("Reconnect server link");
        ServerLink.Instance.Disconnect();
    }

    public void DisconnectRelay()
    {
        Debug.Log("Reconnect relay");
        Network.DisconnectRelay();
    }

    public void AddChallenge()
    {
        // A quest is added only while fewer than DailyQuest.QUEST_MAX quest tokens are held. A
        // successful add also uses up one of availableQuests.
        if(PlayerProfile.local.Inventory.GetItems<QuestToken>().Count < DailyQuest.QUEST_MAX)
        {
            Quest quest = Quest.GetRandom(PlayerProfile.local);
            if(quest != null)
            {
                quest.AddToInventory(PlayerProfile.local.Inventory, 1);
                PlayerProfile.local.availableQuests--;
                ShowInfoText("Challenge added");
            }
            else
            {
                ShowInfoText("Failed to add challenge");
            }
        }
        else
        {
            ShowInfoText("Challenges full");
        }
    }

    public void CompleteChallenge()
    {
        var questTokens = PlayerProfile.local.Inventory.GetItems<QuestToken>();
        if(questTokens.Count > 0)
        {
            // Only the first quest that is not yet ready gets completed. Each progress entry is
            // set to the required count of the condition at the same index, then the method
            // returns.
            foreach(var quest in questTokens)
            {
                if (!quest.isReady)
                {
                    for(int i = 0; i < quest.progress.Length; i++)
                    {
                        quest.progress[i] = quest.QuestAsset.successConditions[i].RequiredEventCount;
                    }
                    ShowInfoText("Challenge completed");
                    return;
                }
            }
            ShowInfoText("Challenges already completed");
        }
        else
        {
            ShowInfoText("No challenges");
        }

    }

}
