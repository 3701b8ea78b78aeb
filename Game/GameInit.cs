/*
 * Starts loading the local profile if none exists and waits for it. SetPlayerName also waits for
 * the profile, so it can be called before loading ends.
 */
using Finger.Profile;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameInit : MonoBehaviour 
{
    IEnumerator Start()
    {
        if (PlayerProfile.local == null)
        {
            PlayerProfile.Load(null, "");
        }

        while (PlayerProfile.local == null)
        {
            yield return null;
        }
    }

    public void SetPlayerName(string name)
    {
        StartCoroutine(UpdateProfileWithName(name));
    }

    IEnumerator UpdateProfileWithName(string name)
    {
        while (PlayerProfile.local == null)
        {
            yield return null;
        }

        PlayerProfile.local.Name = name;
    }
}
