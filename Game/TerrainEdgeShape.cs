/*
 * Stores an array of 2D points set on the component; it has no logic of its own.
 */
using UnityEngine;

public class TerrainEdgeShape : MonoBehaviour
{
    public Vector2[] points;
}
