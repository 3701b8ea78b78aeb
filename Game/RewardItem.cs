/*
 * Reward rows for the rewards page, each a RewardItem subclass whose AnimateResult receives the
 * asset, the count before and after the grant, and a delay. The avatar, vehicle and customization
 * rows build a 3D preview under a ChildMeshFitter, move it to the row's layer and set an icon; the
 * coin row shows the gain as text. The fame and XP rows tween a counter from 0 to the gain,
 * recomputing the rank or level, the progress within it and the labels at each step, and show a
 * level-up marker at the end. None of these subclasses reads delay.
 */
using DG.Tweening;
using Finger.Items;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public abstract class RewardItem : MonoBehaviour
{
    /// <summary>
    /// oldAmount is the inventory count before the grant and newAmount the count after it.
    /// </summary>
    public abstract void AnimateResult(ItemAsset item, int oldAmount, int newAmount, float delay);
}

public class RewardItemAvatar : RewardItem
{
    [SerializeField]
    private ChildMeshFitter meshRoot;
    [SerializeField]
    private Image icon;

    public override void AnimateResult(ItemAsset item, int oldAmount, int newAmount, float delay)
    {
        GameObject meshObj = Instantiate(item.itemPrefab, meshRoot.transform, false);
        // Only prefabs carrying a BattlePassAvatarItem get both faces set to the reward's sprite.
        var battlePassItem = meshObj.GetComponent<BattlePassAvatarItem>();
        if (battlePassItem != null)
        {
            battlePassItem.spriteFront.sprite = item.sprite;
            battlePassItem.spriteBack.sprite = item.sprite;
        }

        Utils.SetLayerRecursively(meshObj, this.gameObject.layer);
        meshRoot.FitChildren();
        icon.sprite = item.sprite;
    }
}

public class RewardItemCoin : RewardItem
{
    [SerializeField]
    TextMeshProUGUI amount;

    public override void AnimateResult(ItemAsset item, int oldAmount, int newAmount, float delay)
    {
        // Shows only the difference, so 120 rising to 170 shows "+50".
        amount.text = "+" + (newAmount - oldAmount);
    }
}

public class RewardItemFame : RewardItem
{
    [SerializeField]
    private GameObject levelUp;

    [SerializeField]
    private TextMeshProUGUI levelText;

    [SerializeField]
    private TextMeshProUGUI levelText2;

    [SerializeField]
    private TextMeshProUGUI amountText;

    [SerializeField]
    private TextMeshProUGUI amountGainedText;

    [SerializeField]
    UIImage progressImage;

    /// <summary>
    /// Tween progress from 0 toward the gain; added to oldAmount, it gives the fame being shown.
    /// </summary>
    private float amountCounter;

    public override void AnimateResult(ItemAsset item, int oldAmount, int newAmount, float delay)
    {
        amountText.text = "-";
        amountGainedText.text = "-";
        var oldLevel = GameInfo.Instance.FameToRank(oldAmount);
        var newLevel = GameInfo.Instance.FameToRank(newAmount);
        // A rank-up is reported to analytics as soon as the row is set up, before the animation
        // shows it.
        var playerRankLevelup = newLevel > oldLevel;

        if (playerRankLevelup)
        {
            Analytics.Instance.PlayerRankUp(newLevel);
        }

        DoAnimation(oldAmount, newAmount, playerRankLevelup);
    }

    private void DoAnimation(int oldAmount, int newAmount, bool playerRankLevelup)
    {
        // A loss gets no sign because the negative number already carries its minus.
        string sign = (newAmount > oldAmount) ? "+" : "";
        levelUp.SetActive(false);
        var progressSize = progressImage.rectTransform.sizeDelta;

        // At each step the rank comes from the floored fame, and progress = (fame − rank start) /
        // (next rank start − rank start). If GetFameRequiredForLevel gives 1000 and 2000, fame
        // 1250 draws the bar at 0.25 of its starting width with "250 / 1000". The target
        // overshoots the gain by 0.01, so flooring the last step still gives the full gain.
        DOTween.To(() => amountCounter, (x) =>
        {
            amountCounter = x;
            var fameAmount = oldAmount + amountCounter;
            int currentLevel = GameInfo.Instance.FameToRank(Mathf.FloorToInt(fameAmount));

            var lastRequired = GameInfo.Instance.GetFameRequiredForLevel(currentLevel);
            var nextRequired = GameInfo.Instance.GetFameRequiredForLevel(currentLevel + 1);
            var progress = (fameAmount - lastRequired) / (nextRequired - lastRequired);

            progressImage.rectTransform.sizeDelta = new Vector2(progress * progressSize.x, progressSize.y);
            amountText.text = (Mathf.RoundToInt(fameAmount - lastRequired)).ToString() + " / " + (Mathf.RoundToInt(nextRequired - lastRequired)).ToString();

            // The gained label stays "-" until the counter passes a whole point in either
            // direction.
            if (x >= 1f || x <= -1f)
            {
                amountGainedText.text = sign + Mathf.FloorToInt(x).ToString();
            }

            levelText.text = currentLevel.ToString();
            levelText2.text = "Rank " + currentLevel.ToString();
        }, (newAmount - oldAmount) + 0.01f, 1f).OnComplete(() =>
        {
            // levelUp is hidden when the animation starts and is shown at the end only after a
            // rank-up.
            levelUp.SetActive(playerRankLevelup);
        });
    }
}

public class RewardItemVehicle : RewardItem
{
    [SerializeField]
    private ChildMeshFitter meshRoot;
    [SerializeField]
    private Image icon;
    [SerializeField]
    private TextMeshProUGUI vehicleName;

    public override void AnimateResult(ItemAsset item, int oldAmount, int newAmount, float delay)
    {
        // A missing itemPrefab only skips the 3D preview; the name and icon are still set.
        var vehicle = item as VehicleDefinition;
        if (vehicle.itemPrefab != null)
        {
            var meshObj = Instantiate(vehicle.itemPrefab, meshRoot.transform, false);
            foreach (var child in meshObj.GetComponentsInChildren<Transform>())
            {
                child.gameObject.layer = gameObject.layer;
            }

            meshRoot.FitChildren();
        }
        vehicleName.text = "\"" + vehicle.vehicleName + "\"";
        // Without a sprite the icon object is hidden rather than left showing its old image.
        if (vehicle.sprite == null)
        {
            icon.gameObject.SetActive(false);
        }
        else
        {
            icon.sprite = vehicle.sprite;
        }
    }
}

public class RewardItemVehicleCustomization : RewardItem
{
    [SerializeField]
    private ChildMeshFitter meshRoot;
    [SerializeField]
    private Image icon;

    public override void AnimateResult(ItemAsset item, int oldAmount, int newAmount, float delay)
    {
        var spray = item as VehicleCustomization;
        var meshObj = Instantiate(spray.itemPrefab, meshRoot.transform, false);
        // As on the result rows, the base prefab's first child is replaced immediately by the
        // customization prefab, so only the new part is on the layer and fitted.
        if (spray.prefab != null)
        {
            DestroyImmediate(meshObj.transform.GetChild(0).gameObject);
            Instantiate(spray.prefab, meshObj.transform);
        }
        else
        {
            Debug.LogError("Invalid customization: " + name);
        }
        Utils.SetLayerRecursively(meshObj, this.gameObject.layer);

        meshRoot.FitChildren();

        if (spray.sprite == null)
        {
            icon.gameObject.SetActive(false);
        }
        else
        {
            icon.sprite = spray.sprite;
        }
    }
}

public class RewardItemXP : RewardItem
{
    [SerializeField]
    private GameObject levelUp;
    [SerializeField]
    private AudioSource animationSfx;

    [SerializeField]
    private TextMeshProUGUI levelText;

    [SerializeField]
    private TextMeshProUGUI amountText;

    [SerializeField]
    private TextMeshProUGUI amountGainedText;

    [SerializeField]
    private UIImage progressImage;

    private float amountCounter;

    public override void AnimateResult(ItemAsset item, int oldAmount, int newAmount, float delay)
    {
        amountText.text = "-";
        // The item is read as a BattlePass, and both levels are floored from the experience
        // counts.
        var battlePass = item as BattlePass;
        var oldLevel = Mathf.FloorToInt(battlePass.GetLevel(oldAmount));
        var newLevel = Mathf.FloorToInt(battlePass.GetLevel(newAmount));
        var playerLevelup = newLevel > oldLevel;
        if (playerLevelup)
        {
            Analytics.Instance.PlayerLevelUp(newLevel);
        }
        DoAnimation(item, oldAmount, newAmount, playerLevelup);
    }

    private void DoAnimation(ItemAsset item, int oldAmount, int newAmount, bool playerLevelup)
    {
        var battlePass = item as BattlePass;
        string sign = (newAmount > oldAmount) ? "+" : "";
        var progressSize = progressImage.rectTransform.sizeDelta;

        levelUp.SetActive(false);

        // The sound fades in over 0.1 s as the count starts, then in OnComplete fades out over 0.5
        // s and stops.
        animationSfx.volume = 0;
        animationSfx.Play();
        animationSfx.DOFade(1f, 0.1f);

        // Unlike the fame row, the target is the exact gain. Each step floors the level at
        // oldAmount + counter and measures progress within it: if GetRequiredExperience gives 400
        // and 600 for the two levels, 450 experience shows 0.25 and "50 / 200".
        DOTween.To(() => amountCounter, (x) =>
        {
            amountCounter = x;
            var gameExp = oldAmount + amountCounter;
            int currentLevel = Mathf.FloorToInt(battlePass.GetLevel(gameExp));

            var lastRequired = battlePass.GetRequiredExperience(currentLevel);
            var nextRequired = battlePass.GetRequiredExperience(currentLevel + 1);
            var progress = (gameExp - lastRequired) / (nextRequired - lastRequired);

            // Progress is written both as fillAmount and as a width scaled from the starting
            // sizeDelta.
            if (progressImage != null)
                progressImage.fillAmount = progress;

            progressImage.rectTransform.sizeDelta = new Vector2(progress * progressSize.x, progressSize.y);
            amountText.text = (Mathf.RoundToInt(oldAmount - lastRequired + amountCounter)).ToString() + " / " + (Mathf.RoundToInt(nextRequired - lastRequired)).ToString();

            if (x >= 1f || x <= -1f)
            {
                amountGainedText.text = sign + Mathf.FloorToInt(x).ToString() + " XP";
            }

            levelText.text = "Level " + currentLevel;
        }, (newAmount - oldAmount), 1f).OnComplete(() =>
        {
            animationSfx.DOFade(0f, 0.5f).OnComplete(() =>
            {
                animationSfx.Stop();
            });
        
            levelUp.SetActive(playerLevelup);
        });
    }
}
