using Finger.Items;
using Newtonsoft.Json;
using System;

/// <summary>
/// An owned vehicle. SerializedType must hold this class's full name for ItemConverter to rebuild
/// it when loading.
/// </summary>
[Serializable]
public class VehicleStatus : IItem
{
    public string SerializedType { get; set; }
    public string Id { get; set; }
    public int Amount { get; set; }
    /// <summary>
    /// Null or empty while the vehicle keeps its own body.
    /// </summary>
    public string SelectedCustomizationId { get; set; }

    [JsonIgnore]
    public VehicleDefinition Definition
    {
        get
        {
            return AssetCollection.FindAssetByType<VehicleDefinition>(Id);
        }
    }

    [JsonIgnore]
    public VehicleCustomization SelectedCustomization
    {
        get
        {
            return Definition.GetCustomization(SelectedCustomizationId);
        }
    }

    public void OnAwake()
    {
    }

    public void OnDestroy()
    {
    }
}
