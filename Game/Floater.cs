/*
 * Abstract base holding a target and world and screen offsets; the two subclasses add an Image or
 * a TextMeshPro.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public abstract class Floater : MonoBehaviour
{
    public Transform target;
    public Vector3 worldOffset;
    public Vector2 screenOffset;
}

public class FloaterImage : Floater
{
    public Image image;
}

public class FloaterText : Floater
{
    public TextMeshPro text;
}
