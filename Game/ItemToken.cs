/*
 * Plain serializable inventory item holding only its serialized type name, id and amount; its
 * lifecycle hooks are empty.
 */
using Finger.Items;
using System;

[Serializable]
public class ItemToken : IItem
{
    public string SerializedType { get; set; }
    public string Id { get; set; }
    public int Amount { get; set; }

    public void OnAwake()
    {
    }

    public void OnDestroy()
    {
    }
}
