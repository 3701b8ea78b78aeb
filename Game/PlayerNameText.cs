/*
 * Shows the local player's name in a text label or in an input field on the same object and, for
 * an input field, saves edits. A non-empty edit is stored on PlayerProfile.local, sent to the
 * server with the player id and saved; an empty edit puts the stored name back into the field.
 */
using Finger.Profile;
using TMPro;
using UnityEngine;

public class PlayerNameText : MonoBehaviour
{
    TextMeshProUGUI text;
    TMP_InputField inputField;

    // Start is called before the first frame update
    void Start()
    {
        text = GetComponent<TextMeshProUGUI>();
        inputField = GetComponent<TMP_InputField>();
        // PlayerNameChanged also prefers the input field, so an object with both components only
        // updates the field.
        if (inputField != null)
        {
            inputField.onEndEdit.AddListener((input) =>
            {
                if (input.Length > 0)
                {
                    // The profile is updated first, so the server call and the save both use the
                    // new name.
                    PlayerProfile.local.Name = input;
                    ServerAPI.Instance.UpdatePlayerName(PlayerProfile.local.PlayerId, PlayerProfile.local.Name);
                    PlayerProfile.Save();
                }
                else
                {
                    PlayerNameChanged();
                }
            });
        }

        PlayerNameChanged();
    }

    void OnDestroy()
    {

    }

    private void PlayerNameChanged()
    {
        if (inputField != null)
        {
            inputField.text = PlayerProfile.local.Name;
        }
        else if (text != null)
        {
            text.text = PlayerProfile.local.Name;
        }
    }
}
