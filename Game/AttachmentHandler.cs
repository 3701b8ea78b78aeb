using UnityEngine;

/// <summary>
/// Named attachment points of a vehicle; each slot is a transform found by its name.
/// </summary>
public class AttachmentHandler : MonoBehaviour
{
    public Transform[] slots;

    Transform FindSlot(string slotName)
    {
        foreach (var slot in slots)
        {
            if (slot.name == slotName)
            {
                return slot;
            }
        }
        return null;
    }

    /// <summary>
    /// Parents the object to the slot, keeping its local placement. False when there is no such
    /// slot.
    /// </summary>
    public bool AttachObjectToSlot(GameObject obj, string slotName)
    {
        var slot = FindSlot(slotName);
        if (slot == null)
        {
            return false;
        }

        obj.transform.SetParent(slot, false);
        return true;
    }

    public void RemoveAllAttachments(string slotName)
    {
        var slot = FindSlot(slotName);
        if (slot == null)
        {
            return;
        }

        foreach (Transform child in slot)
        {
            Destroy(child.gameObject);
        }
    }
}
