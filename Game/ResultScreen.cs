/*
 * End-of-game popup that grants battle pass experience and fame, hands out rewards for levels
 * crossed, saves, and then animates two meters. Open stores the callback, game length and
 * position, and DoOpen computes the gains, reads the old totals, adds the gains and rewards, saves
 * the profile and opens the base popup. AnimateMeters then waits one second, shows root, and for
 * two seconds tweens local experience and fame values while drawing level and rank labels, meter
 * fills and burn effects that follow each fill edge. Close stops the coroutine and destroys the
 * popup object.
 */
using System;
using System.Collections;
using DG.Tweening;
using Finger.Items;
using Finger.Profile;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ResultScreen : UiPopupBase
{
    public GameObject burnEffectPrefab;
    public Image fameMeter;
    public Image experienceMeter;
    public TextMeshProUGUI rankLabel;
    public TextMeshProUGUI levelLabel;

    private Camera m_camera;
    private Canvas m_canvas;
    /// <summary>
    /// Ranks are flat here: every 1000 fame is one rank, with ranks counted from 1.
    /// </summary>
    private const int FAME_PER_RANK = 1000;
    private const float EFFECT_TIME = 2f;
    private float position;
    private float gameLength;
    private Action endCallback;

    private void SetCanvasCamera()
    {
        m_canvas = GetComponentInChildren<Canvas>();
        m_camera = UICamera.Instance?.GetComponent<Camera>();
        if (m_camera == null)
        {
            m_camera = FindObjectOfType<Camera>();
        }
        m_canvas.worldCamera = m_camera;
    }

    IEnumerator AnimateMeters(int startExperience, int startFame, int gainedExperience, int gainedFame)
    {
        yield return new WaitForSeconds(1f);

        root.SetActive(true);
        float experience = startExperience;
        float fame = startFame;

        float endExperience = startExperience + gainedExperience;
        float endFame = startFame + gainedFame;

        // These tweens write only to the captured local variables; the loop below reads them each
        // frame.
        DOTween.To(() => experience, x =>
        {
            experience = x;
        }, endExperience, EFFECT_TIME);
        DOTween.To(() => fame, x =>
        {
            fame = x;
        }, endFame, EFFECT_TIME);

        var burnEffect1 = Instantiate(burnEffectPrefab, FillPosition(experienceMeter), experienceMeter.transform.rotation, experienceMeter.transform);
        var burnEffect2 = Instantiate(burnEffectPrefab, FillPosition(fameMeter), fameMeter.transform.rotation, fameMeter.transform);

        float timer = 0;

        // The check comes before the increment, so the last frame runs once timer passes
        // EFFECT_TIME; both tweens end at the same time.
        while (timer <= EFFECT_TIME)
        {
            timer += Time.deltaTime;

            var level = BattlePass.Current.GetLevel(experience);
            // The fractional part of the level is the fill, so level 3.25 shows 0.25 full and
            // "Level 3".
            experienceMeter.fillAmount = level - Mathf.Floor(level);
            // For example, fame 2350 gives a fill of 350 / 1000 = 0.35 and "Rank 3".
            fameMeter.fillAmount = fame % FAME_PER_RANK / FAME_PER_RANK;

            levelLabel.text = "Level " + Mathf.Floor(level);
            rankLabel.text = "Rank " + (Mathf.FloorToInt(fame / FAME_PER_RANK) + 1);

            burnEffect1.transform.position = FillPosition(experienceMeter);
            burnEffect2.transform.position = FillPosition(fameMeter);
            yield return null;
        }
    }

    /// <summary>
    /// Uses the pass asset found by name rather than BattlePass.Current, and passes both levels
    /// shifted down by one to GetRewards.
    /// </summary>
    private void GiveRewards(int startLevel, int endLevel)
    {
        BattlePass battlePass = AssetCollection.FindAssetByType<BattlePass>("battlepass01");
        {
            foreach (var reward in battlePass.GetRewards(startLevel - 1, endLevel - 1))
            {
                reward.asset.AddToInventory(PlayerProfile.local.Inventory, reward.amount);
            }
        }
    }

    /// <summary>
    /// Returns the midpoint of the meter's left edge moved right by width × fill: with width 200
    /// and fill 0.25 it lands 50 units from the left edge.
    /// </summary>
    private Vector3 FillPosition(Image meter)
    {
        var rectTr = meter.rectTransform;
        Vector3[] corners = new Vector3[4];
        rectTr.GetWorldCorners(corners);
        // GetWorldCorners orders the corners bottom-left, top-left, top-right, bottom-right, so 0
        // to 3 is the bottom edge and 0 to 1 is the left edge.
        float width = Vector3.Distance(corners[0], corners[3]);

        return corners[0] + (corners[1] - corners[0]) * 0.5f + (rectTr.right * width * meter.fillAmount);
    }

    /// <param name="gameLength">Total seconds of the game in level</param>
    /// <param name="relativePosition">Player's position relative to other players. 1st place = 1</param>
    public void Open(Action callBack, float gameLength, float relativePosition)
    {
        endCallback = callBack;
        this.gameLength = gameLength;
        this.position = relativePosition;
        DoOpen(PlayerProfile.local);
    }

    void DoOpen(PlayerProfile profile)
    {
        SetCanvasCamera();

        var bp = BattlePass.Current;
        // Experience is 1.2 per second of play, scaled by position clamped to 0.2–1: a 100 s game
        // at position 0.5 gives 60.
        var experienceGain = Mathf.RoundToInt(gameLength * 1.2f * Mathf.Clamp(position, 0.2f, 1f));
        // Fame is position times five, rounded half to even: position 0.5 gives 2.
        var fameGain = Mathf.RoundToInt(position * 5);
        var oldExperience = PlayerProfile.local.Inventory.Count(bp.id);
        var oldFame = PlayerProfile.local.Inventory.Count("fame");
        // Levels are floored before and after the gain, so GiveRewards receives whole levels; 2.8
        // rising to 3.1 gives 2 and 3.
        var oldLevel = Mathf.FloorToInt(BattlePass.Current.GetLevel(oldExperience));
        var newLevel = Mathf.FloorToInt(BattlePass.Current.GetLevel(oldExperience + experienceGain));

        // The old totals were read above, before these adds, and the animation starts from them.
        BattlePass.Current.AddToInventory(PlayerProfile.local.Inventory, experienceGain);
        var fameItem = AssetCollection.FindAssetByType<ItemAsset>("fame");
        fameItem.AddToInventory(PlayerProfile.local.Inventory, fameGain);

        GiveRewards(oldLevel, newLevel);
        PlayerProfile.Save();

        // The meter coroutine starts only after the gains and rewards are saved.
        base.Open(endCallback, null);
        StartCoroutine(AnimateMeters(oldExperience, oldFame, experienceGain, fameGain));
    }

    public override void Close()
    {
        StopAllCoroutines();
        base.Close();

        // The popup is single-use: Create instantiates a fresh copy each time and Close destroys
        // it.
        Destroy(gameObject);
    }

    public static ResultScreen Create()
    {
        var resultScreen = Instantiate(Resources.Load<ResultScreen>("ResultScreen"));
        if (resultScreen == null)
        {
            Debug.LogError("Could not find resultScreen from resources.");
        }

        return resultScreen;
    }
}
