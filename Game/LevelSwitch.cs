/*
 * Shows the active scene's name and steps to the next build scene.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class LevelSwitch : MonoBehaviour {
    public Text text;
    public Scene[] scenes;

    private void Start() {
        text.text = SceneManager.GetActiveScene().name;
    }

    public void NextLevel() {
        // Wraps around: from the last scene in the build list, it returns to index 0.
        SceneManager.LoadScene((SceneManager.GetActiveScene().buildIndex + 1) % SceneManager.sceneCountInBuildSettings);
    }
}
