/*
 * Fills one battle pass level cell. It shows the level number and a label for the first reward,
 * tints the cell once the level is claimed, and builds a 3D model of the reward. The model is
 * scaled and placed inside the cell, and Update spins it. Only rewards[0] is read, so each level
 * needs at least one reward.
 */
using Finger.Items;
using Finger.Profile;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BattlepassLevelView : MonoBehaviour
{
    public TextMeshProUGUI nextLevelLabel;
    public TextMeshProUGUI rewardLabel;
    public RectTransform rewardSlot;
    public Image rewardImage;
    public Color claimedColor;

    private GameObject rewardModel;

    public void Update()
    {
        if (rewardModel == null)
        {
            return;
        }

        // Turns 36 degrees per second about the local Y axis, one full turn every 10 seconds.
        Vector3 localEuler = new Vector3(0f, 36 * Time.deltaTime, 0f);
		rewardModel.transform.Rotate(localEuler);
	}

    public void Open(BattlePassLevel passLevel, int level)
    {
        // level is zero-based; the label shows level + 1.
        nextLevelLabel.text = (level + 1).ToString();
        rewardModel = CreateModel(passLevel);
        Utils.SetLayerRecursively(rewardModel, LayerMask.NameToLayer("Default"));
        rewardLabel.text = "";
        // Amount 3 with a menuName of Coin gives "3 Coins"; an amount of 1 gives only the name.
        if (passLevel.rewards[0].amount > 1)
            rewardLabel.text += passLevel.rewards[0].amount + " ";
        rewardLabel.text += passLevel.rewards[0].asset.menuName;
        if (passLevel.rewards[0].amount > 1)
            rewardLabel.text += "s";

        // The tint applies only when the last claimed level is strictly greater than the shown
        // number, level + 1.
        if (BattlePass.Current.GetLastClaimedLevel(PlayerProfile.local) > level + 1)
        {
            rewardImage.color = claimedColor;
        }
    }

    /// <summary>
    /// Instantiates the reward's prefab and, for a VehicleCustomization, swaps its first child for
    /// the customization prefab. For a BattlePassAvatarItem it puts the item's sprite on both
    /// faces. The largest bound extent sets the scale so that this extent is 60% of the cell width:
    /// a 200-wide cell and a largest extent of 4 give 200 / 4 * 0.6 = 30.
    /// </summary>
    private GameObject CreateModel(BattlePassLevel passLevel)
    {
        var item = passLevel.rewards[0].asset;
        var rectTransform = GetComponent<RectTransform>();

        GameObject currentObject = Instantiate(item.itemPrefab);
        // Bounds are measured here, before the child swap and before reparenting.
        var bounds = GetBounds(currentObject);

        if (item is VehicleCustomization)
        {
            var vehicleCustomization = (VehicleCustomization)item;
            // DestroyImmediate removes the old child at once, not at the end of the frame as
            // Destroy would.
            DestroyImmediate(currentObject.transform.GetChild(0).gameObject);
            Instantiate(vehicleCustomization.prefab, currentObject.transform);
        }

        var avatarItem = currentObject.GetComponent<BattlePassAvatarItem>();
        if (avatarItem != null)
        {
            avatarItem.spriteFront.sprite = item.sprite;
            avatarItem.spriteBack.sprite = item.sprite;
        }

        var size = bounds.size.x > bounds.size.z ? bounds.size.x : bounds.size.z;
        size = size > bounds.size.y ? size : bounds.size.y;
        // With worldPositionStays false, the model keeps its local values under the slot and does
        // not keep its world pose.
        currentObject.transform.SetParent(rewardSlot.transform, false);
        currentObject.transform.localScale = Vector3.one * rectTransform.sizeDelta.x / size;
        currentObject.transform.localScale *= 0.6f;

        // Set better size for rect
        rectTransform.offsetMin = new Vector2(rectTransform.offsetMin.x, 0);
        rectTransform.offsetMax = new Vector2(rectTransform.offsetMax.x, 0);

        // Center model
        bounds = GetBounds(currentObject);
        // Bounds are measured again after scaling. The centre's local Y times the scale gives the
        // shift that brings the model's centre to the slot's origin height.
        var localSpaceCenter = currentObject.transform.InverseTransformPoint(bounds.center);

        // Pushes the model back on Z by its larger horizontal extent.
        currentObject.transform.localPosition = new Vector3(
                0,
                -localSpaceCenter.y * currentObject.transform.localScale.y,
                bounds.size.x > bounds.size.z
                    ? -bounds.size.x
                    : -bounds.size.z);

        return currentObject;
    }

    /// <summary>
    /// Starts as a zero-size box at the model's position, so that point is always inside the
    /// result. With no MeshRenderer the result stays a zero-size box.
    /// </summary>
    private Bounds GetBounds(GameObject model)
    {
        Bounds bounds = new Bounds(model.transform.position, Vector3.zero);

        if (model.GetComponent<MeshRenderer>() != null)
        {
            bounds.Encapsulate(model.GetComponent<MeshRenderer>().bounds);
        }

        var renderers = model.GetComponentsInChildren<MeshRenderer>();
        foreach (var renderer in renderers)
        {
            bounds.Encapsulate(renderer.bounds);
        }

        return bounds;
    }
}
