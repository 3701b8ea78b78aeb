/*
 * Fills a carousel with GameInfo's vehicle prefabs and swaps in each owned vehicle's selected
 * customization. It shows the selected entry's name and icon, or a locked placeholder. Update
 * polls the carousel's selection; on a change, an owned vehicle becomes the profile's selected
 * vehicle, and vehicleChanged fires with ownership and index. UpdateVehicleList rebuilds the whole
 * list and starts on the profile's current vehicle.
 */
using Finger;
using Finger.Profile;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class VehicleList : MonoBehaviour
{
	[System.Serializable] public class VehicleChangedEvent : UnityEngine.Events.UnityEvent<bool, int> { }
	public ComplexCarousel carousel;
	public ChildMeshFitter meshFitter;
	public Image vehicleIcon;
	public TextMeshProUGUI vehicleName;

	public VehicleChangedEvent vehicleChanged;
	// Start is called before the first frame update
	void Start()
	{
		UpdateVehicleList();
	}

	/// <summary>
	/// Starting at -1 means the first Update always sees a change.
	/// </summary>
	private int selected = -1;
	// Update is called once per frame
	void Update()
	{
		if (carousel.selected != selected)
		{
			selected = carousel.selected;
			var vehicleId = GameInfo.Instance.vehicles[selected].id;
			if (PlayerProfile.local.Inventory.HasItem(vehicleId))
			{
				PlayerProfile.local.SelectedVehicleId = vehicleId;
				vehicleChanged?.Invoke(true, selected);
			}
			else
			{
				vehicleChanged?.Invoke(false, selected);
			}

			UpdateSelectedVehicleInfo();
		}
	}

	void UpdateSelectedVehicleInfo()
	{
		if (selected < 0 || selected >= GameInfo.Instance.vehicles.Length)
			return;

		var vehicleId = GameInfo.Instance.vehicles[selected].id;
		if (PlayerProfile.local.Inventory.HasItem(vehicleId))
		{
			var carItem = GameInfo.Instance.vehicles[selected];
			// Owned vehicles show their name wrapped in quotes.
			vehicleName.text = "\"" + carItem.vehicleName + "\"";
			vehicleIcon.sprite = carItem.sprite;
		}
		else
		{
			vehicleName.text = "LOCKED";
			vehicleIcon.sprite = GameInfo.Instance.lockedSprite;
		}
	}

	public void UpdateVehicleList()
	{
		// Children are removed back to front with DestroyImmediate, so the new entries' sibling
		// indices start at 0.
		for (int i = carousel.content.childCount - 1; i >= 0; i--)
		{
			DestroyImmediate(carousel.content.GetChild(i).gameObject);
		}
		var startIndex = 0;
		foreach (var definition in GameInfo.Instance.vehicles)
		{
			var status = PlayerProfile.local.Inventory.GetItem<VehicleStatus>(definition.id);
			
			var vehicle = GameObject.Instantiate(definition.itemPrefab, carousel.content, false);
			if (status != null && !string.IsNullOrEmpty(status.SelectedCustomizationId))
			{
				// The prefab's first child is replaced by the chosen customization's model.
				DestroyImmediate(vehicle.transform.GetChild(0).gameObject);
				Instantiate(status.SelectedCustomization.prefab, vehicle.transform, false);
			}
			foreach (var item in vehicle.GetComponentsInChildren<Transform>())
			{
				item.DOPunchScale(item.localScale * 0.1f, 0.15f, 10, 1f);
				// Every part is moved to this object's layer.
				item.gameObject.layer = this.gameObject.layer;
			}

			if (definition.id == PlayerProfile.local.SelectedVehicleId)
			{
				// If no vehicle matches the profile, the carousel starts at index 0.
				startIndex = vehicle.transform.GetSiblingIndex();
			}
		}
		meshFitter.FitChildren();
		carousel.Select(startIndex);

		UpdateSelectedVehicleInfo();
	}
}
