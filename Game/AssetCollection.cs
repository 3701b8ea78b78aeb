/*
 * Finds MyAsset entries by id, by type or by both, across every AssetCollection asset that
 * Resources holds. The private instances property loads all collections on first use and keeps
 * them in a static array. All the finders search that same array, collection by collection and
 * then in list order, and return the first match. A miss is logged and returns null or default;
 * none of the finders throw for it.
 */
using Finger.Items;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[CreateAssetMenu(menuName = "Inventory/AssetDatabase")]
public class AssetCollection : ScriptableObject
{
    public List<MyAsset> assets;
    private static AssetCollection[] collections;
    private static AssetCollection[] instances
    {
        get 
        {
            // Check memory cache
            if (collections == null)
            {
                // Search disk
                collections = Resources.LoadAll<AssetCollection>("");
                // The array is cached even when it is empty, so the error is logged only on the
                // first use and later lookups do not search Resources again.
                if(collections == null || collections.Length == 0)
                {
                    Debug.LogError("Could not find any assets from resources.");
                }
            }

            return collections; 
        }
    }

    /// <summary>
    /// Returns the first asset with this id whose runtime type is T or derives from T. An id match
    /// of another type logs an error and the search goes on, so a later asset with the same id and
    /// a fitting type can still be returned.
    /// </summary>
    public static T FindAssetByType<T>(string id) where T : MyAsset
    {
        foreach (var assetCollection in instances)
        {
            foreach (var asset in assetCollection.assets)
            {
                if (asset.id == id)
                {
                    if (typeof(T).IsAssignableFrom(asset.GetType()))
                    {
                        return (T)asset;
                    }
                    else
                    {
                        Debug.LogError(typeof(T).ToString() + " cannot be assigned from requested item.");
                    }
                }
            }
        }

        Debug.LogWarning("Could not find anything from assets with id " + id);
        return default;
    }

    /// <summary>
    /// Collects every asset assignable to T from all collections in search order. The result is an
    /// empty list, never null, when nothing matches.
    /// </summary>
    public static List<T> FindAssetsByType<T>() where T : MyAsset
    {
        var assets = new List<T>();
        foreach (var assetCollection in instances)
        {
            var newItems = assetCollection.assets.FindAll(x => typeof(T).IsAssignableFrom(x.GetType()));
            assets.AddRange(newItems.ConvertAll(x => (T)x));
        }

        return assets;
    }

	public static T FindAssetsByType<T>(string targetId) where T : MyAsset
	{
        foreach (var assetCollection in instances)
        {
            // Compares ids only on assets already of type T, so a same-id asset of another type is
            // skipped without the error logged by FindAssetByType.
            var target = assetCollection.assets.FirstOrDefault(x => typeof(T).IsAssignableFrom(x.GetType()) && x.id == targetId);
            if(target != null)
            {
                return (T)target;
            }
        }

        Debug.LogWarning("Could not find any " + typeof(T) + " with id " + targetId);
        return default;
	}

    /// <summary>
    /// No type check is made: the first id match in search order is returned.
    /// </summary>
    public static MyAsset FindAssetById(string id)
    {
        foreach (var assetCollection in instances)
        {
            foreach (var asset in assetCollection.assets)
            {
                if (asset.id == id)
                {
                    return asset;
                }
            }
        }

        Debug.LogWarning("Could not find anything from assets with id " + id);
        return null;
    }
}
