/*
 * Floating "+N" text that sums score gains arriving close together and fades away after a quiet
 * spell. OnScoreUpdated adds the change since the last reported score to addedScore, shows the
 * total at full alpha, resets showTimer and restarts the bounce. Update starts a 0.5 s FadeOut
 * once 1.5 s pass without an update, and FadeOut clears the sum and hides the text. A new score
 * during the fade stops it, so the running total carries on.
 */
using System.Collections;
using TMPro;
using UnityEngine;

public class ScoreFloater : MonoBehaviour
{
    public TextMeshPro scoreText;

    const float MAX_SHOW_TIME = 1.5f;

    int addedScore;
    /// <summary>
    /// Last score seen; it starts at 0, so the first update counts the whole score as gained.
    /// </summary>
    int previousScore;
    float showTimer;

    Coroutine fadeOutCoroutine;
    Coroutine bounceScaleCoroutine;

    void Start()
    {
        scoreText.enabled = false;
    }

    void Update()
    {
        if (scoreText.enabled)
        {
            showTimer += Time.deltaTime; 
            // The null check stops a second fade from being started on every frame after the
            // limit.
            if (showTimer >= MAX_SHOW_TIME && fadeOutCoroutine == null)
            {
                fadeOutCoroutine = StartCoroutine(FadeOut(0.5f));
            }
        }
    }

    IEnumerator FadeOut(float duration)
    {
        float startTime = Time.time;
        while (Time.time < startTime + duration)
        {
            float t = (Time.time - startTime) / duration;
            scoreText.alpha = 1 - t;
            yield return null;
        }
        scoreText.alpha = 0f;
        addedScore = 0;
        showTimer = 0f;
        fadeOutCoroutine = null;
        scoreText.enabled = false;
    }

    public void OnScoreUpdated(MatchPlayerInfo pi)
    {
        if (fadeOutCoroutine != null)
        {
            StopCoroutine(fadeOutCoroutine);
            fadeOutCoroutine = null;
        }
        scoreText.alpha = 1f;
        // For example, a previous score of 40 and a new one of 55 while "+10" is showing gives
        // "+25".
        addedScore += (pi.score - previousScore);
        scoreText.text = "+" + addedScore;
        previousScore = pi.score;
        showTimer = 0f;
        scoreText.enabled = true;

        if (bounceScaleCoroutine != null)
        { 
            StopCoroutine(bounceScaleCoroutine);
        }
        // Scale is reset before the new bounce so a stopped bounce leaves no leftover size.
        gameObject.transform.localScale = Vector3.one;
        bounceScaleCoroutine = StartCoroutine(Animate.BounceScale(gameObject, 1.2f, 0.2f));
    }
}
