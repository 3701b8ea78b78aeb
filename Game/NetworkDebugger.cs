/*
 * Gathers log lines into a text buffer, newest first and capped at 5000 characters. Unity log
 * messages are taken only in debug builds, and LiteNetLib lines arrive through INetLogger. In
 * debug builds, Tab or a tap of three or more toggles a full-screen box showing
 * Network.DebugText() above the log.
 */
using UnityEngine;
using System;
using LiteNetLib;

public class NetworkDebugger : MonoBehaviour, INetLogger
{
    private bool visible = false;
    private string log = "";

    void OnEnable()
    {
        if (Debug.isDebugBuild)
        {
            Application.logMessageReceived += Log;
        }
    }

    void OnDisable()
    {
        if (Debug.isDebugBuild)
        {
            Application.logMessageReceived -= Log;
        }
    }

    public void WriteNet(NetLogLevel level, string str, params object[] args)
    {
        // Prepends, so cutting to the first 5000 characters drops the oldest text.
        log = string.Format(str, args) + "\n" + log;
        if (log.Length > 5000)
        {
            log = log.Substring(0, 5000);
        }
    }

    public void Log (string logString, string stackTrace, LogType type)
    {
        log = logString + "\n" + log;
        if (log.Length > 5000)
        {
            log = log.Substring(0, 5000);
        }
    }

    void OnGUI()
    {
        if (visible)
        {
            // Changes the shared GUI skin before drawing the box.
            GUI.skin.box.normal.background = Texture2D.whiteTexture;
            GUI.skin.box.normal.textColor = Color.white;
            GUI.skin.box.alignment = TextAnchor.UpperLeft;
            GUI.skin.box.fontSize = 40;
            GUI.backgroundColor = Color.black;
            GUI.Box(new Rect(0,0,Screen.width,Screen.height), Network.DebugText() + "\n\n" + log);
        }
    }

    void Update()
    {
        if (Debug.isDebugBuild)
        {
            if (Input.GetKeyDown(KeyCode.Tab))
            {
                visible = !visible;
            }
            if (Input.touchCount == 1)
            {
                if (Input.GetTouch(0).phase == TouchPhase.Ended)
                {
                    // tapCount above 2 means at least a triple tap ending on a single touch.
                    if (Input.GetTouch(0).tapCount > 2)
                    {
                        visible = !visible;
                    }
                }
            }
        }
    }
}
