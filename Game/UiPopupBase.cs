/*
 * Base for popups: Open stores a completion callback, and Close hides the root object and then
 * invokes that callback if one was stored.
 */
using TMPro;
using UnityEngine;
using System;

public abstract class UiPopupBase : MonoBehaviour
{
    public GameObject root;
    public TextMeshProUGUI headerLabel;

	protected Action OnCompleteCallback;

	protected virtual void Open(Action callBack, params object[] parameters)
	{
		this.OnCompleteCallback = callBack;
	}

	public virtual void Close()
	{
		this.root.SetActive(false);

		if (OnCompleteCallback != null) {
			OnCompleteCallback ();
		}
	}
}
