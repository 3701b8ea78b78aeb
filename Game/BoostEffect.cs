using UnityEngine;

/// <summary>
/// Speeds up the vehicle it sits under for a time, then takes the boost off and removes itself.
/// </summary>
public class BoostEffect : MonoBehaviour
{
    private VehicleController vehicle;
    private FloatStatMultiplier boost;
    private float timer;

    public void StartBoost(float duration, float multiplier)
    {
        vehicle = GetComponentInParent<VehicleController>();
        boost = new FloatStatMultiplier { modifier = multiplier };
        vehicle.acceleration.AddModifier(boost);
        vehicle.maxSpeed.AddModifier(boost);
        timer = duration;
    }

    void Update()
    {
        if (boost == null)
        {
            return;
        }

        timer -= Time.deltaTime;
        if (timer <= 0)
        {
            vehicle.acceleration.RemoveModifier(boost);
            vehicle.maxSpeed.RemoveModifier(boost);
            boost = null;
            Destroy(gameObject);
        }
    }
}
