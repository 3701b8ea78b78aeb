/*
 * Damages DestroyableObject components that touch the collider of a linked CollisionEventSource.
 * Enter applies a one-off hit with optional knockback, and contact that lasts applies damage over
 * time. Handlers are subscribed in Start and removed in OnDestroy. Owners in immunePlayers are
 * skipped only for the hit on enter.
 */
using LiteNetLib;
using System;
using System.Collections.Generic;
using UnityEngine;

public class DealCollisionDamage : MonoBehaviour
{
    public CollisionEventSource collisionEventSource;

    public FloatStat impactDamage;
    public FloatStat damageOverTime;

    public float damageOverTimeDelay;
    public float knockbackForce;
    
    private float damageOverTimeTimer;
    private bool inContact;

    public HashSet<byte> immunePlayers = new HashSet<byte>();

    void Start()
    {
        if (collisionEventSource != null)
        {
            collisionEventSource.EventTriggerEnter += OnTriggerEnter;
            collisionEventSource.EventTriggerStay += OnTriggerStay;
            collisionEventSource.EventCollisionEnter += OnCollisionEnter;
        }
    }

    void OnDestroy()
    {
        if (collisionEventSource != null)
        {
            collisionEventSource.EventTriggerEnter -= OnTriggerEnter;
            collisionEventSource.EventTriggerStay -= OnTriggerStay;
            collisionEventSource.EventCollisionEnter -= OnCollisionEnter;
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        DestroyableObject targetCar = other.GetComponent<DestroyableObject>();
        if (targetCar != null && other.attachedRigidbody != null)
        {
            if (immunePlayers.Contains(targetCar.owner))
                return;
            
            targetCar.TakeDamage(impactDamage.value);
            if (knockbackForce > 0)
            {
                // Knockback pushes along the forward direction of the source's rigidbody. It is
                // applied as a velocity change, so the target's mass does not matter.
                other.attachedRigidbody.AddForce(collisionEventSource.GetComponent<Collider>().attachedRigidbody.transform.forward * knockbackForce, ForceMode.VelocityChange);
            }
        }
    }

    private void OnTriggerStay(Collider other)
    {
        if (damageOverTime.value <= 0)
            return;
        DestroyableObject targetCar = other.GetComponent<DestroyableObject>();
        if (targetCar != null)
        {
            // Each stay call adds one fixed step, so several touching colliders each add to the
            // timer.
            damageOverTimeTimer += Time.fixedDeltaTime;
            // Damage is paid out in whole delays. Example: with delay 0.5 and rate 10, each time
            // the timer passes 0.5 deals 5 damage, and the remainder carries over.
            while (damageOverTimeTimer > damageOverTimeDelay)
            {
                damageOverTimeTimer -= damageOverTimeDelay;
                targetCar.TakeDamage(damageOverTime.value * damageOverTimeDelay);
            }
            inContact = true;
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        OnTriggerEnter(collision.collider);
    }

    /// <summary>
    /// FixedUpdate runs before the stay calls of a step, so it sees whether contact happened in the
    /// previous step. Without that contact, the timer resets to zero.
    /// </summary>
    void FixedUpdate()
    {
        if (!inContact)
        {
            damageOverTimeTimer = 0;
        }
        inContact = false;
    }
}
