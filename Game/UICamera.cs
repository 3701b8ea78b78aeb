/*
 * Exposes the most recently awakened UI camera and its Camera component through a static Instance
 * set in Awake.
 */
using UnityEngine;

public class UICamera : MonoBehaviour
{
    public Camera camera;
    public static UICamera Instance { get; private set; }

    private void Awake()
    {
        Instance = this;
        camera = GetComponent<Camera>();
    }

    private void OnPreRender()
    {
    }
}
