using Finger.Items;
using Finger.Profile;
using UnityEngine;

/// <summary>
/// Popup that grants rewards outside a match: one row per reward, animated from the held count to
/// the new one, then the profile is saved.
/// </summary>
public class RewardView : MonoBehaviour
{
    public GameObject root;
    public Transform rewardList;

    public void AddXP(PlayerProfile profile, int amount)
    {
        Open(profile, new BattleReward[] { new BattleReward { asset = BattlePass.Current, amount = amount } });
    }

    public void Open(PlayerProfile profile, BattleReward[] rewards)
    {
        for (int i = rewardList.childCount - 1; i >= 0; i--)
        {
            Destroy(rewardList.GetChild(i).gameObject);
        }
        root.SetActive(true);

        for (int i = 0; i < rewards.Length; i++)
        {
            // Each reward row starts 0.5 s after the previous one.
            MatchResultScreen.AddReward(rewardList, profile, rewards[i].asset, rewards[i].amount, i * 0.5f);
        }

        PlayerProfile.Save(null, profile);
    }

    public void Close()
    {
        root.SetActive(false);
    }
}
