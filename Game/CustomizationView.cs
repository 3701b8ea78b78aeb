/*
 * Profile popup that shows one button for each avatar asset the player owns and highlights the
 * current one. A click stores the new avatar id, redraws every AvatarView and saves the profile,
 * and SetName does the same for a non-empty name. The handlers use the profile that Open stores,
 * so Open must run first.
 */
using UnityEngine;
using UnityEngine.UI;
using Finger.Profile;
using TMPro;
using System.Collections.Generic;
using Finger.Items;
using System;

public class CustomizationView : MonoBehaviour
{
    public GameObject popup;
    public AvatarButton buttonPrefab;
    public RectTransform contentTransform;
    public TMP_InputField playerName;
    public int buttonsPerRow = 2;

    private PlayerProfile profile;
    private List<AvatarButton> avatarButtons = new List<AvatarButton>();

    // Start is called before the first frame update
    private void Start()
    {
        popup.SetActive(false);
    }

    // Update is called once per frame
    private void Update()
    {
    }

    public void Open()
    {
        Open(PlayerProfile.local);
        Analytics.Instance.ScreenVisit("player_profile", null);
    }

    public void Open(PlayerProfile profile)
    {
        popup.SetActive(true);
        this.profile = profile;
        playerName.text = profile.Name;

        // Each column is columnWidth wide, and a button is centred in its column. Rows step down
        // by the button height.
        var buttonSize = buttonPrefab.GetComponent<RectTransform>().sizeDelta;
        var columnWidth = contentTransform.rect.width / buttonsPerRow;

        // The buttons of an earlier Open are replaced, not added to.
        foreach (var oldButton in avatarButtons)
        {
            Destroy(oldButton.gameObject);
        }
        avatarButtons.Clear();

        // INSTANTIATE AVATAR ASSETS
        int count = 0;
        for (int i = 0; i < GameInfo.Instance.avatarAssets.Length; ++i)
        {
            // Only avatars with a positive count in the inventory get a button. count grows only
            // for these, so the grid has no gaps.
            if(GameInfo.Instance.avatarAssets[i].Count(profile.Inventory) > 0)
            {
                // Buttons fill each row left to right: with 2 per row, the fifth owned avatar
                // (count 4) goes to column 0 of row 2.
                int x = count % buttonsPerRow;
                int y = count / buttonsPerRow;

                var button = Instantiate(buttonPrefab, contentTransform);
                button.avatarId = GameInfo.Instance.avatarAssets[i].id;
                button.GetComponent<Image>().sprite = GameInfo.Instance.avatarAssets[i].sprite;
                // With content 400 wide, 2 per row and a 150-wide button, column 1's button starts
                // at 200 + 100 - 75 = 225.
                button.GetComponent<RectTransform>().localPosition = new Vector3(x * columnWidth + columnWidth / 2 - buttonSize.x/2, -y * buttonSize.y, 0);
                // A per-iteration copy, so each listener keeps its own index and not the loop's
                // final value.
                int itemIndex = i;
                button.GetComponent<Button>().onClick.AddListener(() =>
                {
                    ChooseAvatar(itemIndex);
                });

                count += 1;
                avatarButtons.Add(button);
            }
        }

        // Height comes from the total number of avatar assets, owned or not: 5 assets at 2 per row
        // give 3 rows.
        contentTransform.sizeDelta = new Vector2(0, Mathf.CeilToInt(GameInfo.Instance.avatarAssets.Length / (float)buttonsPerRow) * buttonSize.y);

        UpdateSelectedAvatar();
    }

    /// <summary>
    /// index points into avatarAssets, not into avatarButtons.
    /// </summary>
    void ChooseAvatar(int index)
    {
        profile.currentAvatarId = GameInfo.Instance.avatarAssets[index].id;

        foreach (var avatar in FindObjectsOfType<AvatarView>())
        {
            avatar.Draw(profile);
        }

        UpdateSelectedAvatar();
        PlayerProfile.Save();
    }

    void UpdateSelectedAvatar()
    {
        foreach(var button in avatarButtons)
        {
            button.selectedOverlay.SetActive(button.avatarId == profile.currentAvatarId);
        }
    }

    /// <summary>
    /// An empty name leaves the profile as it is and skips the save.
    /// </summary>
    void SetName(string newName)
    {
        if(newName.Length > 0)
        {
            profile.Name = newName;
            PlayerProfile.Save();

            foreach (var avatar in FindObjectsOfType<AvatarView>())
            {
                avatar.Draw(profile);
            }
        }
    }
}
