using Finger.Items;
using UnityEngine;

/// <summary>
/// A paint job. itemPrefab is the base vehicle model it is shown on.
/// </summary>
[CreateAssetMenu(menuName = "Inventory/VehicleCustomization")]
public class VehicleCustomization : ItemAsset
{
    /// <summary>
    /// The body that replaces the vehicle model's first child.
    /// </summary>
    public GameObject prefab;
}
