/*
 * On Awake, copies its three audio sources onto a Collectible found under its parent, and that
 * pickup plays them.
 */
using UnityEngine;

public class CollectibleSfx : MonoBehaviour
{
	void Awake ()
    {
        Collectible collectible = transform.parent.GetComponentInChildren<Collectible>();
		if (collectible != null)
        {
			collectible.activeSfx = activeSfx;
			collectible.collectSfx = collectSfx;
			collectible.spawnSfx = spawnSfx;
		}
    }

	public AudioSource activeSfx;
	public AudioSource collectSfx;
	public AudioSource spawnSfx;
}
