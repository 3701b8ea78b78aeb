/*
 * Builds a horizontal strip of battle pass level views, 200 units apart, and animates the scroll
 * position and XP meter up to the player's level. Open adds views to the views list, starts the
 * animation and shows root. Close destroys every tracked view and hides root. Open only adds
 * views, so Close must run before the next Open.
 */
using Finger.Items;
using Finger.Profile;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BattlePassView : MonoBehaviour
{
    public GameObject root;
    public BattlepassLevelView battlePassLevelViewPrefab;
    public RectTransform contentTransform;
    public RectTransform progressionPathTransform;
    public Image xpMeterImage;
    public ScrollRect scrollRect;
    public AnimationCurve scrollCurve;
    private List<GameObject> views = new List<GameObject>();

    // Start is called before the first frame update
    private void Start()
    {
        root.SetActive(false);
    }

    // Update is called once per frame
    private void Update()
    {
    }

    public void Open()
    {
        Open(BattlePass.Current);
        Analytics.Instance.ScreenVisit("battlepass", null);
    }

    public void Open(BattlePass pass)
    {
        for (int i = 0; i < pass.levelCount; ++i)
        {
            var newView = Instantiate(battlePassLevelViewPrefab, contentTransform);
            // Level i sits at x = 60 + 200 * i, so level 2 is at 460.
            newView.GetComponent<RectTransform>().localPosition = new Vector3(60 + 200 * i, 0, 0);
            newView.name = "Level: " + i.ToString();
            newView.Open(pass.levels[i], i);
            views.Add(newView.gameObject);
        }

        // Content is 200 units wide per level plus 120, and the progression path is 200 per level.
        // With 5 levels that gives 1120 and 1000.
        contentTransform.sizeDelta = new Vector2(pass.levelCount * 200 + 120, contentTransform.sizeDelta.y);
        progressionPathTransform.sizeDelta = new Vector2(pass.levelCount * 200, progressionPathTransform.sizeDelta.y);

        xpMeterImage.fillAmount = 0;
        var playerExperience = pass.GetPlayerExperience(PlayerProfile.local);
        // The result feeds both the scroll curve and the meter's fill amount in AnimateToLevel.
        float level = (pass.GetLevel(playerExperience) - 1) / pass.levelCount;
        StartCoroutine(AnimateToLevel(scrollRect, level, 0.8f));

        root.SetActive(true);
    }

    /// <summary>
    /// Moves the scroll position and the fill linearly over duration seconds. Above 0.5 it starts
    /// 0.25 below the target, so 0.8 animates from 0.55; otherwise it starts from 0. scrollCurve
    /// turns a level value into a scroll position.
    /// </summary>
    private IEnumerator AnimateToLevel(ScrollRect scrollRect, float level, float duration)
    {
        var startLevel = level > 0.5f ? level - 0.25f : 0f;
        float scrollStart = scrollCurve.Evaluate(startLevel);
        scrollRect.horizontalNormalizedPosition = scrollStart;
        xpMeterImage.fillAmount = startLevel;

        float scrollEnd = scrollCurve.Evaluate(level);
        float startTime = Time.time;
        while (Time.time < startTime + duration)
        {
            float t = (Time.time - startTime) / duration;
            scrollRect.horizontalNormalizedPosition = scrollStart + t * (scrollEnd - scrollStart);
            xpMeterImage.fillAmount = startLevel + t * (level - startLevel);
            yield return null;
        }

        // t stays below 1 on the last frame of the loop, so the end values are set exactly here.
        scrollRect.horizontalNormalizedPosition = scrollEnd;
        xpMeterImage.fillAmount = level;
    }

    public void Close()
    {
        // Destroys every view recorded by Open, then empties the list so the next Open starts from
        // none.
        for(int i = views.Count - 1; i >= 0; --i)
        {
            Destroy(views[i]);
        }
        views.Clear();

        root.SetActive(false);
    }
}
