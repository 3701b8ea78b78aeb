using TMPro;
using UnityEngine;

/// <summary>
/// Sits on the main menu's root object (named MainMenu); other menu parts reach the shared reward
/// view and the info label through it.
/// </summary>
public class MenuManager : MonoBehaviour
{
    public RewardView rewardView;
    public TextMeshProUGUI infoText;

    public void ShowInfoText(string text)
    {
        infoText.text = text;
        infoText.gameObject.SetActive(true);
    }
}
