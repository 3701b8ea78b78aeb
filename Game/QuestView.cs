using Finger.Profile;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One row of the challenges screen: the quest's texts and progress, and a claim button while the
/// challenge is ready.
/// </summary>
public class QuestView : MonoBehaviour
{
    public TextMeshProUGUI headerLabel;
    public TextMeshProUGUI descriptionLabel;
    public TextMeshProUGUI progressLabel;
    public Image progressImage;
    public GameObject claimButton;

    private PlayerProfile profile;
    private QuestToken token;
    private QuestScreen questScreen;
    private RewardView rewardView;

    private void Update()
    {
        if (token != null)
        {
            Refresh();
        }
    }

    public void Open(PlayerProfile profile, QuestToken token, QuestScreen questScreen, RewardView rewardView)
    {
        this.profile = profile;
        this.token = token;
        this.questScreen = questScreen;
        this.rewardView = rewardView;

        headerLabel.text = token.QuestAsset.header;
        descriptionLabel.text = token.QuestAsset.description;
        Refresh();
    }

    private void Refresh()
    {
        progressLabel.text = token.CurrentProgress + " / " + token.MaxProgress;
        progressImage.fillAmount = token.CurrentProgress / (float)token.MaxProgress;
        claimButton.SetActive(token.isReady);
    }

    /// <summary>
    /// Wired to the claim button's click.
    /// </summary>
    public void Claim()
    {
        // A claimed row is gone from the screen at the end of the frame; until then it claims nothing.
        if (token == null || !token.isReady)
        {
            return;
        }

        var quest = token.QuestAsset;
        // The token leaves the inventory first, so the reward view's save stores both changes.
        quest.SubtractFromInventory(profile.Inventory, 1);
        token = null;
        rewardView.Open(profile, quest.reward);
        questScreen.Draw(profile);
    }
}
