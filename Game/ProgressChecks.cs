using Finger.Profile;
using UnityEngine;

/// <summary>
/// Marker (on the challenges button) shown while any held challenge is ready to be claimed.
/// </summary>
public class ProgressChecks : MonoBehaviour
{
    public GameObject marker;

    private void OnEnable()
    {
        QuestToken.QuestUpdateObservers += OnQuestUpdated;
    }

    private void OnDisable()
    {
        QuestToken.QuestUpdateObservers -= OnQuestUpdated;
    }

    private void Start()
    {
        UpdateChecks();
    }

    private void OnQuestUpdated(QuestToken token)
    {
        UpdateChecks();
    }

    public void UpdateChecks()
    {
        marker.SetActive(PlayerProfile.local.Inventory.GetItems<QuestToken>().Exists(x => x.isReady));
    }
}
