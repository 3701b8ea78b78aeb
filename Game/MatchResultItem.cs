/*
 * Fills one row of a match results list for a single player and then animates its score.
 * AnimateResult sets the name, a "-" score placeholder, the avatar sprite when one exists and the
 * ordinal placement, highlights the local player, and builds a vehicle preview under meshRoot.
 * After the given delay, a DOTween sequence calls DoAnimation, which counts the score up from
 * scoreCounter while a sound fades in and out. Each call to AnimateResult adds another vehicle
 * instance under meshRoot, so a row is set up once.
 */
using DG.Tweening;
using Finger.Items;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MatchResultItem : MonoBehaviour
{
    [SerializeField]
    private ChildMeshFitter meshRoot;
    [SerializeField]
    private GameObject crownPrefab;
    [SerializeField]
    private AudioSource animationSfx;
    [SerializeField]
    private Image borderImage;
    [SerializeField]
    private Image avatarImage;
    [SerializeField]
    private TextMeshProUGUI scoreText;
    [SerializeField]
    private TextMeshProUGUI nameText;
    [SerializeField]
    private TextMeshProUGUI placementText;

    /// <summary>
    /// Score currently shown; it starts at 0 on a fresh row, so the count-up tween runs from 0 to
    /// the player's score.
    /// </summary>
    private int scoreCounter;

    public void AnimateResult(MatchPlayerInfo player, int placement, float delay)
    {
        nameText.text = player.name;
        // Placeholder until the delayed count-up starts writing numbers.
        scoreText.text = "-";

        ItemAsset avatarAsset = GameInfo.Instance.GetAvatarAsset(player.avatar);
        // Without a usable avatar asset the image keeps whatever sprite the prefab already had.
        if (avatarAsset!=null && avatarAsset.sprite!=null)
        {
            avatarImage.sprite = avatarAsset.sprite;
        }

        // Placements 1 to 3 get their own suffix and any other placement takes "th", so 4 gives
        // "4th".
        if (placement == 1)
        {
            placementText.text = "1st";
        }
        else if (placement == 2)
        {
            placementText.text = "2nd";
        }
        else if (placement == 3)
        {
            placementText.text = "3rd";
        }
        else
        {
            placementText.text = placement.ToString() + "th";
        }

        // Only the local player's row gets the highlight name color and a visible border; the else
        // branch hides the border on every other row.
        if (player.playerId == Network.playerId)
        {
            nameText.color = new Color(1, 0.935f, 0.273f, 1);
            borderImage.enabled = true;
        }
        else
        {
            borderImage.enabled = false;
        }

        VehicleDefinition vehicle = GameInfo.Instance.GetVehicleById(player.vehicle);
        GameObject meshObj = Instantiate(vehicle.itemPrefab, meshRoot.transform, false);
        VehicleCustomization vehicleCustomization = vehicle.GetCustomization(player.vehicleCustomization);
        if (vehicleCustomization != null)
        {
            // A customization replaces the vehicle prefab's first child; DestroyImmediate removes
            // it at once, so the new part is the only one in place when the layer loop and fitting
            // run.
            DestroyImmediate(meshObj.transform.GetChild(0).gameObject);
            Instantiate(vehicleCustomization.prefab, meshObj.transform);
        }

        // Every spawned transform, including the customization, is moved onto this row's layer.
        foreach (var item in meshObj.GetComponentsInChildren<Transform>())
        {
            item.gameObject.layer = gameObject.layer;
        }
        // FitChildren is called only after the swap and the layer change, so it sees the final
        // mesh.
        meshRoot.FitChildren();

        DOTween.Sequence()
            .AppendInterval(delay)
            .AppendCallback(() =>
            {
                DoAnimation(player, placement);
            });
    }

    private void DoAnimation(MatchPlayerInfo player, int placement)
    {
        animationSfx.volume = 0f;
        animationSfx.Play();
        // The sound starts muted and fades to full volume over 0.1 s while the score counts.
        animationSfx.DOFade(1, 0.1f);

        // Integer tween from scoreCounter to player.score over 0.2 s, writing each step to the
        // label; when it finishes, the sound fades out over 0.5 s and is then stopped.
        DOTween.To(() => scoreCounter, (x) =>
        {
            scoreCounter = x;
            scoreText.text = x.ToString();
        }, player.score, 0.2f).OnComplete(() =>
        {
            animationSfx.DOFade(0, 0.5f).OnComplete(() => {
                animationSfx.Stop();
            });
        });
    }
}
