/*
 * Shows a profile's name and avatar sprite. Start draws the local player's profile, and other
 * views call Draw again after the profile changes.
 */
using Finger.Items;
using Finger.Profile;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AvatarView : MonoBehaviour
{
    private Sprite avatarSprite;
    public Image avatarImage;
    public TextMeshProUGUI nameLabel;

    // Start is called before the first frame update
    public void Start()
    {
        Draw(PlayerProfile.local);
    }

    public void Draw(PlayerProfile profile)
    {
        nameLabel.text = profile.Name;
        var asset = GameInfo.Instance.GetAvatarAsset(profile.currentAvatarId);
        if (asset != null)
        {
            avatarImage.sprite = asset.sprite;
        }
        else
        {
            // An id without a matching asset falls back to the first avatar asset, so avatarAssets
            // must not be empty.
            avatarImage.sprite = GameInfo.Instance.avatarAssets[0].sprite;
        }
    }
}
