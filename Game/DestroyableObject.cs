using UnityEngine;

/// <summary>
/// Health of a player's vehicle. Damage lowers it on every peer; at zero the owning peer destroys
/// the player, who respawns, as a kill trigger does.
/// </summary>
public class DestroyableObject : NetworkComponent
{
    public float health = 100;

    public void TakeDamage(float amount)
    {
        health -= amount;
        if (health <= 0 && IsLocalPlayer)
        {
            TagGameMode.Instance.DestroyLocalPlayer(owner, Vector3.up, null, true, true);
        }
    }
}
