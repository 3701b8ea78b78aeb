/*
 * Relays Unity's collision and trigger callbacks on this object to public delegate fields.
 * Components that are not attached to this collider, such as DealCollisionDamage, can react to its
 * physics events this way. Each handler invokes its delegate only when something is subscribed.
 */
using UnityEngine;

public class CollisionEventSource : MonoBehaviour
{
    public delegate void CollisionDelegate(Collision collision);
    public delegate void TriggerDelegate(Collider other);

    /// <summary>
    /// These are plain public fields, so any code can assign, combine with += and -=, or invoke
    /// them directly.
    /// </summary>
    public CollisionDelegate EventCollisionEnter;
    public CollisionDelegate EventCollisionExit;
    public CollisionDelegate EventCollisionStay;

    public TriggerDelegate EventTriggerEnter;
    public TriggerDelegate EventTriggerExit;
    public TriggerDelegate EventTriggerStay;


    private void OnCollisionEnter(Collision collision)
    {
        if (EventCollisionEnter != null)
        {
            EventCollisionEnter(collision);
        }
    }

    private void OnCollisionExit(Collision collision)
    {
        if (EventCollisionExit != null)
        {
            EventCollisionExit(collision);
        }
    }

    private void OnCollisionStay(Collision collision)
    {
        if (EventCollisionStay != null)
        {
            EventCollisionStay(collision);
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (EventTriggerEnter != null)
        {
            EventTriggerEnter(other);
        }
    }

    private void OnTriggerStay(Collider other)
    {
        if (EventTriggerStay != null)
        {
            EventTriggerStay(other);
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (EventTriggerExit != null)
        {
            EventTriggerExit(other);
        }
    }

}
