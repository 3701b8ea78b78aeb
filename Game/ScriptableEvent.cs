using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// An event kept as an asset, so scripts in different scenes can raise and hear it without
/// referencing each other.
/// </summary>
[CreateAssetMenu(menuName = "Events/ScriptableEvent")]
public class ScriptableEvent : ScriptableObject
{
    public UnityEvent<int> Event = new UnityEvent<int>();

    /// <summary>
    /// Each call counts as one occurrence.
    /// </summary>
    public void Invoke()
    {
        Event.Invoke(1);
    }
}
