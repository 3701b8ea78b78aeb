using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Spawns a surface trail under one wheel and applies that surface's friction modifier while the
/// trail lasts.
/// </summary>
public class WheelTrail : MonoBehaviour
{
	public VehicleController vehicle;
	public GameObject trailPrefab;

	private GameObject trail;
	private SurfaceInfo surface;

	private Dictionary<GameObject, float> lastTrailEndTime = new Dictionary<GameObject, float>();

	private GameObject GetSurfaceTrailPrefab(SurfaceInfo surfaceInfo)
	{
		if (surfaceInfo.trailPrefab != null)
			return surfaceInfo.trailPrefab;
		return trailPrefab;
	}

	void OnDestroy()
	{
		if (trail != null)
			Destroy(trail.gameObject);
	}

	public void StartTrail(SurfaceInfo surfaceInfo)
	{
		if (trail != null)
		{
			if (GetSurfaceTrailPrefab(surface) != GetSurfaceTrailPrefab(surfaceInfo))
			{
				if (!EndTrail()) //end current trail, will end on the next frame; don't start one already if it wont
	    	 		return;
			}
			else
			{
				return; // we already have a trail with the type to be displayed, so don't recreate
			}
		}
		
		// After a trail ends, the same trail type cannot restart within the surface's
		// frictionImmunityTime.
		if (lastTrailEndTime.ContainsKey(GetSurfaceTrailPrefab(surfaceInfo)) && 
			Time.time - lastTrailEndTime[GetSurfaceTrailPrefab(surfaceInfo)] < surfaceInfo.frictionImmunityTime)
			return;

		// Surfaces owned by this vehicle's owner leave no trail, except for local bots.
		if (surfaceInfo.networkComponent != null && surfaceInfo.networkComponent.owner == vehicle.owner && !vehicle.IsLocalBotPlayer)
		{
			return;
		}
		
		if (surfaceInfo.useFrictionMultiplier && surfaceInfo.frictionMultiplier != null)
		{
			vehicle.wheelFriction.AddModifier(surfaceInfo.frictionMultiplier);
			frictionApplied = true;
		}

		surface = surfaceInfo;

		trailEndDelay = surface.trailEndDelay;
		trail = Instantiate(GetSurfaceTrailPrefab(surface), transform);
	}

	private float trailEndDelay;
	bool frictionApplied = false;

	/// <summary>
	/// Returns false while the end delay is still running; Update ends the trail once the delay
	/// runs out.
	/// </summary>
	public bool EndTrail()
	{
		// return early cus already ended
		if (trail == null)
			return true;

		if (trailEndDelay <= 0)
		{
			if (frictionApplied && surface.useFrictionMultiplier && surface.frictionMultiplier != null)
			{
				vehicle.wheelFriction.RemoveModifier(surface.frictionMultiplier);
			}
			// Records the end time for the immunity check in StartTrail.
			lastTrailEndTime[GetSurfaceTrailPrefab(surface)] = Time.time;
			surface = null;
			// Detached and destroyed after 10 seconds so the trail left behind does not vanish at
			// once.
			trail.transform.parent = null;
			Destroy(trail, 10);
			trail = null;
			return true;
		}
		else
		{
			// return false cus ur wheel doesn't want to leave the trail yet
			return false;
		}
	}

	private void Update()
	{
		if (trail != null && trailEndDelay > 0)
		{
			trailEndDelay -= Time.deltaTime;
			if (trailEndDelay <= 0)
			{
				EndTrail();
			}
		}
	}
}
