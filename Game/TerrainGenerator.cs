/*
 * Requires a MeshFilter and MeshRenderer and holds five materials plus three face-flip flags for
 * the front, back and surface faces, with no logic here.
 */
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class TerrainGenerator : MonoBehaviour
{
    public Material materialFront;
    public Material materialBack;
    public Material materialSurface;
    public Material materialFrontEdge;
    public Material materialBackEdge;

    public bool flipFrontFaces;
    public bool flipBackFaces;
    public bool flipSurfaceFaces;
}
