/*
 * Holds a player's items as a flat list of IItem entries keyed by Id, with queries by id or by
 * item type and guarded add and subtract operations. Add caps the total per id, then merges into
 * an existing entry or else appends and wakes a new one. Subtract refuses when the total is short
 * and removes entries that fall to zero or below. Each successful change raises
 * OnInventoryUpdateObservers with the affected id, which the owning profile relays to its own
 * observers. Init must run after loading so stored entries get the OnAwake that Add gives new
 * ones.
 */
using Newtonsoft.Json;

using System.Collections.Generic;
using System.Linq;

using UnityEngine;

namespace Finger.Items
{
    [System.Serializable]
    public class Inventory
    {
        public delegate void OnInventoryUpdate(string id);

        public event OnInventoryUpdate OnInventoryUpdateObservers;

        [JsonProperty("entries")]
        private List<IItem> entries = new List<IItem>();

        /// <summary>
        /// Sums Amount over every entry with the id, and gives 0 when none match.
        /// </summary>
        public int Count(string id)
        {
            return entries.FindAll(x => x.Id == id).Sum(y => y.Amount);
        }

        /// <summary>
        /// Counts matching entries rather than their amounts, and includes subclasses of T.
        /// </summary>
        public int Count<T>()
        {
            return entries.FindAll(x => typeof(T).IsAssignableFrom(x.GetType())).Count;
        }


        public List<IItem> GetItems(string itemId)
        {
            return entries.FindAll(x => x.Id == itemId);
        }

        public IItem GetItem(string itemId)
        {
            return entries.FirstOrDefault(x => x.Id == itemId);
        }

        public bool HasItem(string itemId)
        {
            return GetItem(itemId) != null;
        }

        public T GetItem<T>(string itemId) where T : IItem
        {
            return (T)entries.FirstOrDefault(x => x.Id == itemId && typeof(T).IsAssignableFrom(x.GetType()));
        }

        public T GetItem<T>() where T : IItem
        {
            return (T)entries.FirstOrDefault(x => typeof(T).IsAssignableFrom(x.GetType()));
        }

        public List<T> GetItems<T>() where T : IItem
        {
            return entries.FindAll(x => typeof(T).IsAssignableFrom(x.GetType())).ConvertAll(x => (T)x);
        }

        public void Init()
        {
            foreach (IItem entry in entries)
            {
                entry.OnAwake();
            }
        }

        public void OnDestroy()
        {
            foreach (IItem entry in entries)
            {
                entry.OnDestroy();
            }
        }

        /// <summary>
        /// SerializedType is set from T, the compile-time type at the call site, not the runtime
        /// type. The amount is clamped to the room left under maxAmount: with 95 held and a max of
        /// 100, adding 10 stores 5. Once the cap is reached, the clamp gives zero or less and
        /// nothing is added.
        /// </summary>
        public bool Add<T>(T item, int stackSize, int maxAmount) where T : IItem
        {
            int count = Count(item.Id);

            item.SerializedType = typeof(T).FullName;

            item.Amount = Mathf.Clamp(item.Amount, 0, maxAmount - count);

            if (item.Amount <= 0)
            {
                return false;
            }

            // A merge raises the event but skips OnAwake, which only newly appended entries
            // receive.
            for (int i = 0; i < entries.Count; i++)
            {
                if (entries[i].Id == item.Id)
                {
                    entries[i].Amount += item.Amount;

                    OnInventoryUpdateObservers?.Invoke(item.Id);

                    return true;
                }
            }

            entries.Add(item);
            item.OnAwake();

            OnInventoryUpdateObservers?.Invoke(item.Id);

            return true;
        }

        public bool Subtract(IItem item)
        {
            // The check is on the total held: when fewer are held than requested, nothing changes
            // and no event fires.
            if (Count(item.Id) < item.Amount)
            {
                return false;
            }

            for (int i = 0; i < entries.Count; i++)
            {
                if (entries[i].Id == item.Id)
                {
                    entries[i].Amount -= item.Amount;

                    if(entries[i].Amount <= 0)
                    {
                        var entry = entries[i];

                        entries.Remove(entry);

                        entry.OnDestroy();
                    }
                }
            }

            OnInventoryUpdateObservers?.Invoke(item.Id);

            return true;
        }

        public bool Subtract(string id, int amount)
        {
            if (Count(id) < amount)
            {
                return false;
            }

            for (int i = 0; i < entries.Count; i++)
            {
                if (entries[i].Id == id)
                {
                    entries[i].Amount -= amount;
                }

                if (entries[i].Amount <= 0)
                {
                    var entry = entries[i];

                    entries.Remove(entry);
                    entry.OnDestroy();

                    break;
                }
            }

            OnInventoryUpdateObservers?.Invoke(id);

            return true;
        }

        /// <summary>
        /// Each item is subtracted on its own, so earlier successes stay applied when a later one
        /// fails; the result is false if any failed.
        /// </summary>
        public bool Subtract(List<IItem> items)
        {
            bool success = true;

            for (int i = 0; i < items.Count; i++)
            {
                if (!Subtract(items[i]))
                {
                    success = false;
                }
            }

            return success;
        }

        public bool Subtract(IItem[] items)
        {
            return Subtract(new List<IItem>(items));
        }

        /// <summary>
        /// Kept out of the JSON; lists the type, id and amount of each entry, one per line.
        /// </summary>
        [JsonIgnore]
        public string Report
        {
            get
            {
                var result = "Inventory contains: \n";

                foreach (IItem item in entries)
                {
                    result += item.GetType() + ": " + item.Id + ", " + item.Amount + "\n";
                }

                return result;
            }
        }
    }
}
