/*
 * Coroutine helpers that drive transforms, image fill and material colour over frames; callers
 * start them with StartCoroutine, and each yields null once per frame. RotateLoopLin,
 * RotateLoopCos and Bounce loop forever and end only when whoever started them stops them. The
 * timed ones snap to their target value when done. EaseOutBack is shared by the timed ones to
 * overshoot the target before settling, and RemoveFromList also destroys the item it animates.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Animate {
    /// <summary>
    /// Swings obj back and forth around its starting rotation, with phase moving linearly between
    /// -1 and 1 at speed units per second of scaled time, so the extremes are startRotation plus or
    /// minus angle.
    /// </summary>
    static public System.Collections.IEnumerator RotateLoopLin(GameObject obj, Vector3 angle, float speed)
    {
        Vector3 startRotation = obj.transform.rotation.eulerAngles;

        bool up = true;
        float phase = 0.0f;
        while(true)
        {
            // Clamping lands phase exactly on 1 or -1, which the equality checks below rely on to
            // flip direction; with speed 2, phase goes from 0 to 1 in 0.5 s, then takes 1 s to
            // reach -1.
            phase = Mathf.Clamp(phase + (up ? 1.0f : -1.0f) * Time.deltaTime * speed, -1.0f, 1.0f);
            if(phase == 1.0f)
                up = false;
            if (phase == -1.0f)
                up = true;

            obj.transform.rotation = Quaternion.Euler(startRotation + phase * angle);

            yield return null;
        }
    }
    static public System.Collections.IEnumerator RotateLoopCos(GameObject obj, Vector3 angle, float speed)
    {
        Vector3 startRotation = obj.transform.rotation.eulerAngles;
        while (true)
        {
            // The cosine uses absolute Time.time rather than time since start, so the first frame
            // can be anywhere in the swing, not at startRotation.
            obj.transform.rotation = Quaternion.Euler(startRotation + Mathf.Cos(Time.time * speed) * angle);
            yield return null;
        }
    }

    /// <summary>
    /// Maps 0 to 0 and 1 to 1 but overshoots in between: input 0.5 gives about 1.088. Inputs past 1
    /// keep rising slightly, so 1.05 gives about 1.005.
    /// </summary>
    static public float EaseOutBack(float time)
    {
        const float s = 1.70158f;
        time = time - 1;
        return time * time * ((s + 1) * time + s) + 1;
    }

    /// <summary>
    /// Multiplies the starting localScale by scale over duration seconds of game time, so scale 2
    /// doubles it; with easeOut the scale passes beyond the end value before settling.
    /// </summary>
    static public System.Collections.IEnumerator ScaleBy(GameObject o, float scale, float duration, bool easeOut = true) {
        Vector3 startScale = o.transform.localScale;
        Vector3 endScale = startScale * scale;
        float startTime = Time.time;
        float endTime = startTime + duration;
        float time = Time.time;
        // The test uses the time from the previous pass, so one frame can run with ratio above 1;
        // the assignment after the loop snaps to the exact end scale. A duration of zero skips the
        // loop entirely.
        while(time < endTime) {
            time = Time.time;
            float ratio = easeOut ? EaseOutBack((time - startTime) / duration) : (time - startTime) / duration;
            o.transform.localScale = (1.0f - ratio) * startScale + ratio * endScale;
            yield return null;
        }
        o.transform.localScale = endScale;
    }

    static public System.Collections.IEnumerator BounceScale(GameObject obj, float scaleBy, float duration)
    {
        Vector3 startScale = obj.transform.localScale;
        Vector3 peakScale = startScale * scaleBy;
        float startTime = Time.time;
        while (Time.time < startTime + duration)
        {
            // Triangle ratio: it rises from 0 to 1 in the first half and falls back to 0 in the
            // second; with duration 1, both 0.25 s and 0.75 s give 0.5.
            float ratio = 2.0f * (Time.time - startTime) / duration;
            if (ratio > 1.0f)
            {
                ratio = 2.0f - ratio;
            }
            obj.transform.localScale = (1.0f - ratio) * startScale + ratio * peakScale;
            yield return null;
        }
        // Restores the original scale, since the last frame usually stops short of ratio 0.
        obj.transform.localScale = startScale;
    }

    static public System.Collections.IEnumerator Bounce(GameObject obj, Vector3 vector, float speed)
    {
        Vector3 startPosition = obj.transform.position;
        while (true)
        {
            // Offsets position by vector times the cosine of absolute game time, oscillating
            // between startPosition minus vector and plus vector.
            obj.transform.position = startPosition + Mathf.Cos(Time.time * speed) * vector;
            yield return null;
        }
    }

    static public System.Collections.IEnumerator ImageFill(Image image, float fill, float duration = 0.5f, bool easeOut = true)
    {
        float startFill = image.fillAmount;
        float startTime = Time.time;
        float endTime = startTime + duration;
        float time;
        // The do-while runs at least one frame; LerpUnclamped lets the eased ratio push fillAmount
        // past the target before the final assignment pins it to fill.
        do {
            time = Time.time;
            float ratio = easeOut ? EaseOutBack((time - startTime) / duration) : (time - startTime) / duration;
            image.fillAmount = Mathf.LerpUnclamped(startFill, fill, ratio);
            yield return null;
        } while (time <= endTime);
        image.fillAmount = fill;
    }

    static public System.Collections.IEnumerator FadeOutTextAfter(TMPro.TextMeshProUGUI text, float delay, float duration)
    {
        // Waits in scaled time, then starts a fade to zero alpha that ignores time scale; the
        // coroutine ends as soon as the fade is started.
        yield return new WaitForSeconds(delay);
        text.CrossFadeAlpha(0.0f, duration, true);
    }

    /// <summary>
    /// Fades the material up from black and transparent to its colour at entry over 0.5 s, since
    /// all four channels, alpha included, are multiplied by ratio. Pass unscaledTime to keep it
    /// running while Time.timeScale is 0.
    /// </summary>
    static public System.Collections.IEnumerator FadeIn(Material material, bool unscaledTime)
    {
        const float duration = 0.5f;
        Color startColor = material.color;
        float timer = duration;
        do {
            // Capping each step at Time.maximumDeltaTime keeps one long frame from consuming the
            // whole fade at once.
            float dt = Mathf.Min(unscaledTime ? Time.unscaledDeltaTime : Time.deltaTime, Time.maximumDeltaTime);
            timer -= dt;
            float ratio = Mathf.Clamp01(1.0f - timer / duration);
            material.color = startColor * ratio;
            yield return null;
        } while (timer > 0.0f);
    }

    /// <summary>
    /// Grows transform from zero to the scale it had on entry, with an EaseOutBack overshoot, so
    /// the caller must set the full scale before starting, as ConnectingPopup.Show does.
    /// </summary>
    static public System.Collections.IEnumerator PopupOpen(Transform transform, bool unscaledTime)
    {
        const float duration = 0.5f;
        Vector3 startScale = transform.localScale;
        float timer = duration;
        do {
            float dt = Mathf.Min(unscaledTime ? Time.unscaledDeltaTime : Time.deltaTime, Time.maximumDeltaTime);
            timer -= dt;
            float ratio = Mathf.Clamp01(1.0f - timer / duration);
            ratio = EaseOutBack(ratio);
            transform.localScale = startScale * ratio;
            yield return null;
        } while (timer > 0.0f);
    }

    /// <summary>
    /// Animates a newly added layout child: its Y scale grows from 0 while it slides down from one
    /// item height above its laid-out spot to that spot, over 0.3 s.
    /// </summary>
    static public System.Collections.IEnumerator AddToList(Transform transform)
    {
        const float duration = 0.3f;
        // Rebuilding the parent layout first makes this child's localPosition and rect final, so
        // startY and startHeight are the settled values.
        LayoutRebuilder.ForceRebuildLayoutImmediate(transform.parent as RectTransform);
        float startScale = transform.localScale.y;
        float startY = transform.localPosition.y;
        float startHeight = (transform as RectTransform).rect.height;
        float startTime = Time.time;
        float endTime = startTime + duration;
        float time;
        do {
            time = Time.time;
            // Clamping before easing makes the last pass, which runs after endTime, evaluate to
            // exactly 1, so the item ends at full scale and at startY with no snap needed.
            float ratio = EaseOutBack(Mathf.Clamp01((time - startTime) / duration));
            transform.localScale = new Vector3(transform.localScale.x, Mathf.LerpUnclamped(startScale * 0.0f, startScale, ratio), transform.localScale.z);
            transform.localPosition = new Vector2(transform.localPosition.x, startY + startHeight * (1.0f - ratio));
            yield return null;
        } while (time <= endTime);
    }

    /// <summary>
    /// Collapses a layout child and destroys it: its Y scale shrinks to 0 over 0.3 s while every
    /// later sibling slides up by the item's height, then layout is handed back to those siblings.
    /// </summary>
    static public System.Collections.IEnumerator RemoveFromList(Transform transform)
    {
        const float duration = 0.3f;
        float startScale = transform.localScale.y;
        float startTime = Time.time;
        float endTime = startTime + duration;
        float startHeight = (transform as RectTransform).rect.height;
        int index = transform.GetSiblingIndex();
        // Start Y positions are stored for this item and every sibling after it, which are taken out
        // of layout so they can be moved by hand.
        float[] starty = new float[transform.parent.childCount - index];
        for (int i = index; i < transform.parent.childCount; ++i)
        {
            Transform child = transform.parent.GetChild(i);
            // Every child from this one onward must carry a LayoutElement, or GetComponent returns
            // null here.
            child.GetComponent<LayoutElement>().ignoreLayout = true;
            starty[i - index] = child.transform.localPosition.y;
        }
        float time;
        do {
            time = Time.time;
            float ratio = EaseOutBack((time - startTime) / duration);
            transform.localScale = new Vector3(transform.localScale.x, Mathf.LerpUnclamped(startScale, 0.0f, ratio), transform.localScale.z);
            for (int i = index; i < transform.parent.childCount; ++i)
            {
                Transform child = transform.parent.GetChild(i);
                // The removed item stays in place while it shrinks; later siblings move by
                // startHeight times ratio, which halfway through is about 1.09 item heights
                // because of the overshoot.
                float mul = i == index ? ratio * 0.0f : ratio;
                child.localPosition = new Vector3(child.localPosition.x, starty[i - index] + startHeight * mul, child.localPosition.z);
            }
            yield return null;
        } while (time <= endTime);
        // Starts at index + 1: only the siblings get layout back, and the removed item stays out
        // of layout until it is destroyed.
        for (int i = index + 1; i < transform.parent.childCount; ++i)
        {
            transform.parent.GetChild(i).GetComponent<LayoutElement>().ignoreLayout = false;
        }
        UnityEngine.Object.Destroy(transform.gameObject);
    }
}
