/*
 * Challenge screen. It grants each day's quest allowance, hands out random quests until QUEST_MAX
 * are held, and lists one QuestView per held QuestToken in equal-height rows. A countdown to the
 * next refresh shows when no more quests can be taken. Start refreshes the local profile and hides
 * root. Draw refreshes again and rebuilds the list, and Update keeps the countdown text current
 * while showTimer is set.
 */
using Finger.Profile;
using TMPro;
using UnityEngine;

public class QuestScreen : MonoBehaviour
{
    public RewardView rewardView;
    public ProgressChecks checks;

    public GameObject root;
    public RectTransform content;
    public RectTransform scrollView;
    public QuestView questViewPrefab;
    public TextMeshProUGUI collectQuestLabel;

    private PlayerProfile targetProfile;
    private int freeQuests;
    private bool showTimer;

    // Start is called before the first frame update
    public void Start()
    {
        RefreshQuests(PlayerProfile.local);
        root.SetActive(false);
    }

    // Update is called once per frame
    private void Update()
    {
        if (showTimer)
        {
            collectQuestLabel.text = "New challenges in: " + DailyQuest.TimeToRefresh.Pretty();
        }
        else
        {
            collectQuestLabel.text = "";
        }
	}

    private void RefreshQuests(PlayerProfile profile)
    {
        // The date alone, at midnight, taken from the game clock in DailyQuest.DateNow.
        var dayNow = new System.DateTime(DailyQuest.DateNow.Year, DailyQuest.DateNow.Month, DailyQuest.DateNow.Day);
        if (dayNow > profile.LastQuestCollect)
        {
            var questDiff = dayNow - profile.LastQuestCollect;
            // Each elapsed day grants QUEST_MAX, capped at QUEST_MAX in total: 1 left plus 2 days
            // gives 1 + 6, clamped to 3. Moving LastQuestCollect to today stops the same days
            // being counted again.
            profile.availableQuests = Mathf.Clamp(profile.availableQuests + questDiff.Days * DailyQuest.QUEST_MAX, 0, DailyQuest.QUEST_MAX);
            profile.LastQuestCollect = dayNow;
        }

        var existingQuestCount = profile.Inventory.Count<QuestToken>();
        // Fills only the empty slots and never takes more than the allowance: holding 1 with 3
        // available takes 2 and leaves freeQuests at 1.
        var amountToTake = Mathf.Clamp(DailyQuest.QUEST_MAX - existingQuestCount, 0, profile.availableQuests);

        // freeQuests is set before the loop, while availableQuests drops only for quests actually
        // given, since GetRandom can return null.
        freeQuests = profile.availableQuests - amountToTake;
        for (int i = 0; i < amountToTake; ++i)
        {
            var newQuest = Quest.GetRandom(profile);
            if(newQuest != null)
            {
                newQuest.AddToInventory(profile.Inventory, 1);
                profile.availableQuests -= 1;
            }
        }

        // Saves only when there were slots to fill; a change made only to the daily allowance is
        // not saved here.
        if (amountToTake > 0)
        {
            PlayerProfile.Save(myProfile: profile);
        }
    }

    private void Clear()
    {
        // Destroy takes effect at the end of the frame, so the old views are still children until
        // then.
        foreach (Transform r in content.transform)
        {
            Destroy(r.gameObject);
        }

        content.sizeDelta = new Vector2(content.sizeDelta.x, 0);
    }

    public void Draw()
    {
        Draw(PlayerProfile.local);
        Analytics.Instance.ScreenVisit("challenges", null);
    }

    public void Draw(PlayerProfile profile)
    {
        root.SetActive(true);
        targetProfile = profile;
        RefreshQuests(profile);

        Clear();
        var items = profile.Inventory.GetItems<QuestToken>();

        // Each row is a QUEST_MAX share of the visible height: a 600-tall view gives 200-high
        // rows, and the content height is the item count times that.
        float height = scrollView.rect.height / DailyQuest.QUEST_MAX;
        float width = scrollView.rect.width;
        content.sizeDelta = new Vector2(content.sizeDelta.x, items.Count * height);

        for (int i = 0; i < items.Count; ++i)
        {
            var instance = Instantiate(questViewPrefab, content.transform);
            var rectTransform = instance.GetComponent<RectTransform>();
            rectTransform.sizeDelta = new Vector2(width, height);

            rectTransform.localPosition = new Vector3(0f, -i * height, 0f);
            instance.Open(profile, items[i], this, rewardView);
        }

        // The countdown shows only when no allowance is left and fewer than QUEST_MAX quests are
        // held.
        if(freeQuests <= 0 && items.Count <= DailyQuest.QUEST_MAX - 1)
        {
            collectQuestLabel.text = "New challenges in: " + DailyQuest.TimeToRefresh.Pretty();
            showTimer = true;
        }
        else
        {
            collectQuestLabel.text = "";
            showTimer = false;
        }

        checks?.UpdateChecks();
    }

    public void Close()
    {
        root.SetActive(false);
    }
    public void Toggle()
    {
        if (root.activeSelf)
        {
            Close();
        }
        else
        {
            Draw();
        }
    }

    /// <summary>
    /// Loads the QuestScreen prefab from Resources, creates it under the canvas and draws it for
    /// the given profile.
    /// </summary>
    public static QuestScreen Create(Canvas canvas, PlayerProfile profile)
    {
        var prefab = Resources.Load<QuestScreen>("QuestScreen");

        var instance = Instantiate(prefab, canvas.transform);
        instance.Draw(profile);

        return instance;
    }
}
