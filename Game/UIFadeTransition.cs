using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIFadeTransition : MonoBehaviour
{
    public Image image;
    public float duration = 0.300f;

    /// <summary>
    /// Set in Awake; the most recently woken instance wins.
    /// </summary>
    public static UIFadeTransition Instance = null;
    private Color clearColor;
	private Color solidColor;
    private Tweener fadeIn;
	private void Awake() {
        clearColor = new Color(image.color.r, image.color.g, image.color.b, 0f);
        solidColor = new Color(image.color.r, image.color.g, image.color.b, 1f);
        // Drawn last among its siblings so the overlay covers the rest of the canvas.
        this.transform.SetAsLastSibling();
        Instance = this;
    }

    public Tweener TransitionOut()
    {
        // Starts fully clear so the fade always begins from the same point, even mid-transition;
        // a fade-in still running is stopped so it does not hide the image.
        fadeIn.Kill();
        image.color = clearColor;

        image.gameObject.SetActive(true);
        return image.DOFade(1f, duration);
    }

    public Tweener TransitionIn()
    {
        // Starts solid and hides the image once clear so it stops blocking the screen.
        image.color = solidColor;

        image.gameObject.SetActive(true);
        return fadeIn = image.DOFade(0f, duration).OnComplete(() => {
            image.gameObject.SetActive(false);
        });
    }
}
