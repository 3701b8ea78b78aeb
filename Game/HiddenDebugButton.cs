/*
 * Every tenth click toggles the "networkStats" preference that GameModeBase reads at Start, shows
 * the new state in the menu and saves the preferences.
 */
using UnityEngine;

public class HiddenDebugButton : MonoBehaviour
{
    MenuManager menuManager;
    private int clickCount;

    private void Start()
    {
        menuManager = GameObject.Find("MainMenu").GetComponent<MenuManager>();
    }

    public void OnClick()
    {
        clickCount++;

        if(clickCount >= 10)
        {
            // Any value above zero counts as on, matching the check in GameModeBase.
            bool enabled = PlayerPrefs.GetInt("networkStats", 0) > 0;

            PlayerPrefs.SetInt("networkStats", (!enabled) ? 1 : 0);
            menuManager.ShowInfoText("Network stats: " + ((enabled) ? "OFF" : "ON"));
            clickCount = 0;
            PlayerPrefs.Save();
        }
    }
}
