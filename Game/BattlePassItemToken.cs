/*
 * Serializable battle pass inventory item that stores the last claimed level next to its id and
 * amount. Its lifecycle hooks do nothing.
 */
using Finger.Items;
using System;
using UnityEngine;

[Serializable]
public class BattlePassItemToken : IItem
{
    public string SerializedType { get; set; }
    public string Id { get; set; }
    public int Amount { get; set; }
    public int ClaimedLevel { get; set; }

    public void OnAwake()
    {
    }

    public void OnDestroy()
    {
    }
}
