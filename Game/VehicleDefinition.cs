using Finger.Items;
using UnityEngine;

[CreateAssetMenu(menuName = "Inventory/Vehicle")]
public class VehicleDefinition : ItemAsset
{
    public string vehicleName;

    /// <summary>
    /// The playable vehicle spawned in a match. itemPrefab is the model shown in menus.
    /// </summary>
    public VehicleController vehiclePrefab;

    public VehicleCustomization[] customizations;

    /// <summary>
    /// Returns null when no customization has this id, so a null or empty id keeps the vehicle's
    /// own body.
    /// </summary>
    public VehicleCustomization GetCustomization(string customizationId)
    {
        foreach (VehicleCustomization customization in customizations)
        {
            if (customization.id == customizationId)
            {
                return customization;
            }
        }

        return null;
    }

    /// <summary>
    /// The id of one customization picked at random, or null when the vehicle has none.
    /// </summary>
    public string GetRandomCustomization()
    {
        if (customizations.Length == 0)
        {
            return null;
        }

        return customizations[Random.Range(0, customizations.Length)].id;
    }

    public override void AddToInventory(Inventory inventory, int amount)
    {
        Debug.Log("Added " + amount + " " + id + " to local player inventory");

        // VehicleStatus is used instead of ItemToken, so the selected customization can live on
        // the same inventory entry.
        var status = new VehicleStatus
        {
            SerializedType = typeof(VehicleStatus).FullName,
            Id = id,
            Amount = amount
        };

        inventory.Add(status, stackSize, maxAmount);
    }
}
