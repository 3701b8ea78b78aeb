/*
 * Sets up persistent managed objects once and detects when they already exist. The static flag
 * lets GameModeBase know whether an initializer has run in this session.
 */
using UnityEngine;

public class Initializer : MonoBehaviour
{
    public GameObject[] managedObjects;
    static bool initialized;

    private void Awake()
    {
        // The frame rate is set only on the first initializer of the run, because the flag is
        // static.
        if (!initialized)
        {
            Application.targetFrameRate = 60;
        }

        GameObject[] instances = GameObject.FindGameObjectsWithTag("ManagedObject");

        // No tagged objects means a first start, so every prefab is created and kept across scene
        // loads; a count mismatch is only logged.
        if (instances.Length == 0)
        {
            // Initialize
            foreach (GameObject obj in managedObjects)
            {
                DontDestroyOnLoad(Instantiate(obj));
            }
        }
        else if (instances.Length != managedObjects.Length)
        {
            Debug.LogError("Unexpected amount of manged objects!");
        }

        initialized = true;
    }

    public static bool IsInitialized()
    {
        return initialized;
    }


}
