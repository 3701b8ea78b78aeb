using Finger.Profile;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;

/// <summary>
/// The shared setup of every test: a fresh engine world, PlayerPrefs in a new temporary file, the
/// game's data registered, and the game's static caches emptied. Test classes derive from it.
/// </summary>
public abstract class TestWorld : IDisposable
{
    readonly string prefsPath = Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid().ToString("N") + ".txt");

    /// <summary>
    /// The exceptions the engine logged since the test began, as it logs one that a message throws.
    /// </summary>
    protected readonly List<string> Exceptions = new List<string>();

    protected TestWorld()
    {
        EngineHost.PlayerPrefsPath = prefsPath;
        Application.logMessageReceived += CollectException;
        Start();
    }

    void CollectException(string condition, string stackTrace, LogType type)
    {
        if (type == LogType.Exception)
        {
            Exceptions.Add(condition + " " + stackTrace);
        }
    }

    /// <summary>
    /// Quits and starts the game again: PlayerPrefs are written to their file as the engine does at
    /// quit, and everything else is built anew.
    /// </summary>
    protected void Restart()
    {
        PlayerPrefs.Save();
        Start();
    }

    void Start()
    {
        EngineHost.Reset();
        ClearStatics();
        GameData.Register();
    }

    /// <summary>
    /// The game keeps these for the whole session and has no way to clear them.
    /// </summary>
    static void ClearStatics()
    {
        ClearStatic(typeof(AssetCollection), "collections");
        ClearStatic(typeof(Quest), "_quests");
        ClearStatic(typeof(GameInfo), "instance");
        ClearStatic(typeof(PlayerProfile), "local_");
        ClearStatic(typeof(PlayerProfile), "OnProfileInitObservers");
        ClearStatic(typeof(QuestToken), "QuestUpdateObservers");
        ClearStatic(typeof(Initializer), "initialized");
        PlayerProfile.saveMethod = PlayerProfile.SaveMethod.Local;
        Network.playerId = 0;
    }

    static void ClearStatic(Type type, string field)
    {
        type.GetField(field, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).SetValue(null, null);
    }

    /// <summary>
    /// Runs the engine's frames, 0.1 s each, for that long.
    /// </summary>
    protected static void Run(float seconds)
    {
        for (float t = 0; t < seconds - 0.001f; t += 0.1f)
        {
            EngineHost.Frame(0.1f);
        }
    }

    public void Dispose()
    {
        Application.logMessageReceived -= CollectException;
        File.Delete(prefsPath);
    }
}
