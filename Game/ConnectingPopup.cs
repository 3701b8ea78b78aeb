/*
 * Reports server connection state in a popup. On start it fades and scales in, then rewrites its
 * title, message, spinner and store button whenever the static Network connection status changes.
 * Start subscribes and applies the current status at once; OnDestroy unsubscribes, so a destroyed
 * popup no longer receives callbacks. The spinner is driven from unscaled time, so it keeps moving
 * while the game is paused.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ConnectingPopup : MonoBehaviour
{
    public GameObject root;
    public Image background;
    public GameObject spinner;
    public TextMeshProUGUI title;
    public string MessageText
    {
        get {
            return message.text;
        }
        set {
            message.text = value;
        }
    }
    public TextMeshProUGUI message;
    public bool ShowSpinner
    {
        get {
            return spinner.activeSelf;
        }
        set {
            spinner.SetActive(value);
        }
    }

    public GameObject goToStoreButton;

    private Material backgroundMat;
    private Material spinnerMat;

    private void Start()
    {
        // unique materials
        backgroundMat = new Material(background.material);
        background.material = backgroundMat;
        // The spinner's material is not copied, so the _UnscaledTime value set in Update goes to
        // the material Image returns.
        spinnerMat = spinner.GetComponent<Image>().material;

        // Animate in, then open
        StartCoroutine(Show());

        // Register for connection-status callbacks
        Network.ConnectionStatusChanged += OnConnectionStatusChanged;
        OnConnectionStatusChanged(Network.ConnectionStatus);
    }

    private void OnDestroy()
    {
        Network.ConnectionStatusChanged -= OnConnectionStatusChanged;
    }

    IEnumerator Show()
    {
        // Play open animation
        Color color = backgroundMat.color;

        // wait for the canvas to appear (a little sketchy)
        backgroundMat.color = Color.clear;
        root.transform.localScale = Vector3.zero;
        // A real-time wait, so the delay still passes when Time.timeScale is 0.
        yield return new WaitForSecondsRealtime(0.3f);

        // Colour and scale must be restored before the helpers start, because FadeIn and PopupOpen
        // animate toward the values they read on entry.
        backgroundMat.color = color;
        root.transform.localScale = Vector3.one;

        StartCoroutine(Animate.FadeIn(backgroundMat, true));
        StartCoroutine(Animate.PopupOpen(root.transform, true));
    }

    /// <summary>
    /// Any status other than UpdateRequired and Connected falls to the offline branch with the
    /// spinner. Each call logs a screen visit, including the one made from Start.
    /// </summary>
    void OnConnectionStatusChanged(Network.NetworkConnectionStatus connectionStatus)
    {
        if (connectionStatus == Network.NetworkConnectionStatus.UpdateRequired)
        {
            title.text = "Good News!";
            MessageText = "New Update Available";
            ShowSpinner = false;
            goToStoreButton.SetActive(true);

            Analytics.Instance.ScreenVisit("force_update_popup");
        }
        else if (connectionStatus == Network.NetworkConnectionStatus.Connected)
        {
            title.text = "Online";
            MessageText = "Connected!";
            ShowSpinner = false;
            goToStoreButton.SetActive(false);

            Analytics.Instance.ScreenVisit("connected_popup");
        }
        else
        {
            title.text = "Offline";
            MessageText = "Connecting to server";
            ShowSpinner = true;
            goToStoreButton.SetActive(false);

            Analytics.Instance.ScreenVisit("offline_popup");
        }
    }

    public void GoToStoreClicked()
    {
        // Opens the store page for this app, built from Application.identifier.
        Application.OpenURL("https://play.google.com/store/apps/details?id=" + Application.identifier);
    }

    void Update()
    {
        // Multiplied by 4, so the shader's time value runs four times faster than real time.
        spinnerMat.SetFloat("_UnscaledTime", Time.unscaledTime * 4.0f);
    }
}
