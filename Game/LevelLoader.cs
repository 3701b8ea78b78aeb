/*
 * Loads arena and menu scenes. The arena is picked from a rotation driven by shared network time.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class LevelLoader : MonoBehaviour {
    string currentLevel;

    public string menuScene;

    /// <summary>
    /// Arenas rotate every arenaDuration units of network time: with a duration of 300, a time of
    /// 1000 and two arenas, the index is 3 % 2 = 1.
    /// </summary>
    public string SceneId { get { return info.Arenas[(Network.Time / info.arenaDuration) % info.Arenas.Length]; } }
    /// <summary>
    /// With a duration of 300 and a time of 1000, the remaining time is 300 - 100 = 200.
    /// </summary>
    public int RemainingTime { get { return (info.arenaDuration - Network.Time % info.arenaDuration); } }

    public GameInfo info;

    bool levelReady;

    int heroIndex;

    private void Start() {
        SceneManager.sceneLoaded += SceneLoaded;
        SceneManager.sceneUnloaded += SceneUnloaded;
    }

    void SceneLoaded(Scene scene, LoadSceneMode mode) {
        SceneManager.SetActiveScene(scene);
    }

    void SceneUnloaded(Scene scene) {
    }

    public void Load() {
        // The first call loads the current rotation arena; a later call only unloads that level.
        if (currentLevel == null) {
            currentLevel = SceneId;
            SceneManager.LoadSceneAsync(currentLevel);
        }
        else {
            SceneManager.UnloadSceneAsync(currentLevel);
        }
    }

    public void GotoMainMenu() {
        // Leaves the game session before unloading the level, then loads the menu; nothing happens
        // if the menu is already current.
        if (currentLevel != menuScene) {
            if (currentLevel != null) {
                Network.LeaveGameSession();
                SceneManager.UnloadScene(currentLevel);
                currentLevel = null;
            }

            SceneManager.LoadSceneAsync(menuScene);
        }
    }
}
