/*
 * Runs the assigned callback once when the component's Awake fires, then removes the component.
 */
using UnityEngine;

class CallWhenActive : MonoBehaviour
{
    public delegate void Callback();

    public Callback callback;

    public void Awake()
    {
        if (callback != null)
        {
            callback();
        }
        Destroy(this);
    }
}
