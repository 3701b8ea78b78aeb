/*
 * Base asset type whose string id is the key AssetCollection searches by.
 */
using UnityEngine;

public class MyAsset : ScriptableObject
{
    [UniqueIdentifier]
    public string id;
}
