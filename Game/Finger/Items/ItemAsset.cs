/*
 * Describes an item type through data set in the editor, and turns requests into inventory
 * operations on ItemToken entries under the asset's id, with maxAmount capping how many one
 * inventory may hold.
 */
using UnityEngine;

namespace Finger.Items
{
    [CreateAssetMenu(menuName = "Inventory/Item")]
    public class ItemAsset : MyAsset
    {
        public RewardItem rewardItemPrefab;

        public string menuName;

        [Tooltip ("Item sprite representation")]
        public Sprite sprite;
        [Tooltip("Item gameObject representation")]
        public GameObject itemPrefab;

        [Tooltip ("Item sprite representation")]
        public bool isUnique;
        public bool isIndestructible;
        public bool isQuestItem;
        public bool destroyOnUse;

        public int stackSize = 1;
        public int maxAmount = 100;

        public float encumbranceValue;

        public virtual void AddToInventory(Inventory inventory, int amount)
        {
            Debug.Log("Added " + amount + " " + id + " to local player inventory");

            inventory.Add(new ItemToken
            {
                SerializedType = typeof(ItemToken).FullName,
                Id = id,
                Amount = amount

            }, stackSize, maxAmount);
        }

        /// <summary>
        /// The result of Subtract is discarded, so when fewer than amount are held the inventory
        /// stays unchanged and the caller gets no signal.
        /// </summary>
        public virtual void SubtractFromInventory(Inventory inventory, int amount)
        {
            inventory.Subtract(new ItemToken
            {
                Id = id,
                Amount = amount
            });
        }

        /// <summary>
        /// The total held across all entries with this asset's id.
        /// </summary>
        public int Count(Inventory targetInventory)
        {
            return targetInventory.Count(id);
        }
    }

}
