/*
 * Invokes every assigned ScriptableEvent, in array order, when TriggerAll is called.
 */
using UnityEngine;

public class TriggerEvents : MonoBehaviour
{
	public ScriptableEvent[] events;

	public void TriggerAll()
	{
		foreach (var item in events)
		{
			item.Invoke();
		}
	}
}
