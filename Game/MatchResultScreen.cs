/*
 * Runs a two-page end-of-match dialog: results first, then rewards. Start builds the results page
 * from match.PlayersByScore, creating staggered MatchResultItem rows for the top three and firing
 * the won and completed events for the local player. The first NextButtonClicked destroys the
 * results list and shows the rewards page, which grants each match reward through AddReward,
 * updates the battle pass token's claimed level and saves the profile. The second click raises
 * OnDialogClosed. match must be set before Start runs, and playerProfile before the first Next
 * click.
 */
using DG.Tweening;
using Finger;
using Finger.Profile;
using Finger.Items;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

public class MatchResultScreen : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI title;
    [SerializeField]
    private Transform resultList;
    [SerializeField]
    private Transform rewardList;
    [SerializeField]
    private MatchResultItem itemPrefab;

    public UnityEvent OnDialogClosed;

    public ScriptableEvent matchCompletedEvent;
    public ScriptableEvent matchWonEvent;

    public PlayerProfile playerProfile { get; set; }
    public MatchInfo match { get; set; }
    public AudioSource stampSfx;

    /// <summary>
    /// 0 while the results page is showing, 1 once the rewards page has been shown.
    /// </summary>
    private int page;

    private void Start()
    {
        ShowResultScreen();
    }

    private void AnimatePageIn()
    {
        // Both punches run at the same time on the root transform over 0.4 s, and each page calls
        // this when it appears.
        transform.DOPunchScale(Vector3.one * 0.5f, 0.4f, 10, 1.0f);
        transform.DOBlendablePunchRotation(Vector3.one * 5f, 0.4f, 10, 1.0f);
    }

    private void ShowResultScreen()
    {
        stampSfx.Play();
        title.text = "RESULTS";
        // Removes any rows already under the list before new ones are added.
        for (int i = resultList.childCount - 1; i >= 0; i--)
        {
            Destroy(resultList.GetChild(i).gameObject);
        }

        var sequence = DOTween.Sequence();
        // Counts from 1 in score order, so it is the player's rank whether or not a row is shown.
        int placement = 1;
        foreach (var player in match.PlayersByScore)
        {
            // Only the top three get a row; the local player's match events fire at any placement.
            if (placement <= 3)
            {
                var item = Instantiate(itemPrefab, resultList);
                // The delay is placement × 0.2 s, so the three rows start at 0.2, 0.4 and 0.6 s.
                item.AnimateResult(player, placement, placement * 0.2f);
            }
            if (player.playerId == Network.playerId)
            {
                TriggerEvents(placement);
            }
            placement++;
        }

        AnimatePageIn();
    }

    private void TriggerEvents(int placement)
    {
        // A win fires matchWonEvent before matchCompletedEvent; every other placement fires only
        // the completed event.
        if (placement == 1)
        {
            matchWonEvent?.Invoke();
        }
        matchCompletedEvent?.Invoke();
    }

    /// <summary>
    /// A zero amount shows and grants nothing. Otherwise a row is spawned only when the asset has a
    /// reward prefab, and it animates from the count read before the grant to that count plus
    /// amount. The count must be read before AddToInventory, or both numbers would already include
    /// the gain.
    /// </summary>
    public static void AddReward(Transform rewardList, PlayerProfile profile, ItemAsset reward, int amount, float delay)
    {
        if (amount == 0)
        {
            return;
        }

        if (reward.rewardItemPrefab != null)
        {
            var rewardItem = Instantiate(reward.rewardItemPrefab, rewardList);
            int currentCount = reward.Count(profile.Inventory);
            rewardItem.AnimateResult(reward, currentCount, currentCount + amount, delay);
        }

        reward.AddToInventory(profile.Inventory, amount);
    }

    private void ShowRewardScreen()
    {
        stampSfx.Play();
        title.text = "REWARDS";
        rewardList.gameObject.SetActive(true);

        // Each reward starts 0.5 s after the previous one: 0, 0.5, 1.0 s and so on.
        int delay = 0;
        foreach (var reward in GameInfo.Instance.GetMatchRewards(playerProfile, match))
        {
            AddReward(rewardList, playerProfile, reward.asset, reward.amount, delay * 0.5f);
            delay++;
        }

        // If the profile holds a token for the current pass, its claimed level is set to the
        // floored player level, so 4.7 becomes 4.
        var battlePassItem = playerProfile.Inventory.GetItem(BattlePass.Current.id);
        if (battlePassItem != null && battlePassItem is BattlePassItemToken)
        {
            int newLevel = Mathf.FloorToInt(BattlePass.Current.GetPlayerLevel(playerProfile));
            ((BattlePassItemToken)battlePassItem).ClaimedLevel = newLevel;
        }

        AnimatePageIn();

        // Saves after the rewards and the claimed level have been written to the inventory.
        PlayerProfile.Save();
    }

    public void NextButtonClicked()
    {
        // The first click moves to rewards; every later click only raises OnDialogClosed.
        if (page == 0)
        {
            page++;
            // Destroying the list object removes all result rows with it; the rewards page reuses
            // the same title and stamp sound.
            Destroy(resultList.gameObject);
            ShowRewardScreen();
        }
        else
        {
            OnDialogClosed?.Invoke();
        }
    }
}
