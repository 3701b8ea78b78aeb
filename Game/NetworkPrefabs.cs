/*
 * Maps integer ids to spawnable objects. Listed prefabs get sequential indices starting at 0.
 * Generated objects get ids from a name hash whose top byte is forced to 0xFF, which makes them
 * negative and distinct from list indices. InstantiatePrefab uses that top byte to either
 * instantiate from the list or call the registered generator, which may read extra data from the
 * reader.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LiteNetLib.Utils;
using UnityEngine;

[Serializable] // Have to be serializable, otherwise not serialized by Unity
public class NetworkPrefabs
{
    private class PrefabGenerator
    {
        public NetworkPrefabs.DeserializeGenerated deserializeGenerated;
        public string name;
    }

    public delegate void SerializeGenerated(NetDataWriter writer);

    public delegate GameObject DeserializeGenerated(Vector3 position, Quaternion rotation, NetDataReader reader);

    public List<GameObject> prefabs = new List<GameObject>();

    public Dictionary<GameObject, int> indexForPrefab = new Dictionary<GameObject, int>();

    private Dictionary<int, PrefabGenerator> generators = new Dictionary<int, PrefabGenerator>();

    public int RegisterPrefab(GameObject prefab)
    {
        prefabs.Add(prefab);
        int prefabId = prefabs.Count - 1;
        // Dictionary.Add throws if the same prefab is registered twice.
        indexForPrefab.Add(prefab, prefabId);
        return prefabId;
    }

    private int PrefabIdFromName(string name)
    {
        // 32-bit FNV-1a over the name's UTF-16 chars, wrapping on uint overflow.
        var hash = 0x811c9dc5;
        for (int i = 0; i < name.Length; i++)
        {
            hash = (hash ^ name[i]) * 16777619;
        }

        // Keeps the low 24 bits and sets the top 8; e.g. hash 0x12345678 gives 0xFF345678, which
        // is int -13347208.
        return (int) (0xffffffffff000000 | hash & 0x00ffffff);
    }

    public int RegisterPrefab(string name, DeserializeGenerated deserialize)
    {
        var prefabId = PrefabIdFromName(name);
        // The indexer overwrites any earlier generator with the same id, including different names
        // that collide in 24 bits.
        generators[prefabId] = new PrefabGenerator {name = name, deserializeGenerated = deserialize};
        return prefabId;
    }

    public int GetPrefabId(GameObject prefab)
    {
        return indexForPrefab[prefab];
    }

    public GameObject InstantiatePrefab(int prefab, Vector3 position, Quaternion rotation, Transform parent)
    {
        // An index at or past the count logs a warning and returns null.
        if (prefab >= prefabs.Count)
        {
            Debug.LogWarning("Prefab not found: " + prefab);
            return null;
        }
        if (parent == null)
        {
            return GameObject.Instantiate(prefabs[prefab], position, rotation);
        }
        else
        {
            // With a parent, position and rotation are local to it and converted to world space.
            return GameObject.Instantiate(prefabs[prefab], parent.transform.TransformPoint(position), parent.rotation * rotation, parent);
        }
    }

    public GameObject InstantiatePrefab(int id, Vector3 position, Quaternion rotation, NetDataReader reader, Transform parent)
    {
        // A top byte of 0xFF marks a generated id; anything else is treated as a list index.
        var type = ((uint)id >> 24) & 0xff;
        if (type != 0xff)
        {
            return InstantiatePrefab(id, position, rotation, parent);
        }

        PrefabGenerator generator;

        if (!generators.TryGetValue(id, out generator))
        {
            Debug.Log("Not found: " + id);
            return null;
        }

        return generator.deserializeGenerated(position, rotation, reader);
    }

    public bool IsValid(int id)
    {
        // An id is valid if it is an in-range index or a registered generator.
        return (id >= 0 && id < prefabs.Count) || generators.ContainsKey(id);
    }

    public string GetName(int index)
    {
        if (index >= 0 && prefabs.Count > index)
        {
            return prefabs[index].name;
        }
        // Out-of-range indices, including generated ids, give an empty name.
        return "";
    }
}
