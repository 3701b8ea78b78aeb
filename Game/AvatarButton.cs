/*
 * Holds one avatar choice's id and selection overlay, and Click raises OnClickEvent when it is
 * set.
 */
using UnityEngine;
using UnityEngine.Events;

public class AvatarButton : MonoBehaviour
{
    public string avatarId;
    public GameObject selectedOverlay;
    public UnityEvent OnClickEvent;

    public void Click()
    {
        OnClickEvent?.Invoke();
    }
}
