/*
 * Keeps a text label showing the amount of one inventory item. Start waits for the local profile
 * before subscribing to inventory updates, and OnDestroy removes that subscription.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using Finger.Profile;
using Finger.Items;

public class InventoryHook : MonoBehaviour
{
    public string id = "default";
    TextMeshProUGUI text;
    Inventory inventory;
    // Start is called before the first frame update
    IEnumerator Start()
    {
        text = gameObject.GetComponent<TextMeshProUGUI>();

		// Polls every 0.2 s of real time, so the loop works even when timeScale is zero.
		while(PlayerProfile.local == null) {
			yield return new WaitForSecondsRealtime(0.2f);
		}

		inventory = PlayerProfile.local.Inventory;
		inventory.OnInventoryUpdateObservers += InventoryUpdated;
		InventoryUpdated(id);
    }

    private void OnDestroy()
    {
		// Set only once Start has subscribed.
		if (inventory != null) {
			inventory.OnInventoryUpdateObservers -= InventoryUpdated;
		}
    }

    private void InventoryUpdated(string id)
    {
		if (this.id == id) {
			// The null-conditional leaves the amount blank when the item does not exist, showing
			// for example "gems : ".
			text.text = id + " : " + PlayerProfile.local.Inventory.GetItem(id)?.Amount;
		}
    }
}
