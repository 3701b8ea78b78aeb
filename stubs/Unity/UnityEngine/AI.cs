// Stand-in for the Unity engine's navigation (UnityEngine.AI; the engine is not on this machine): there is no navigation mesh, an agent holds its values.
namespace UnityEngine.AI
{
    public class NavMeshPath
    {
        public Vector3[] corners { get; } = new Vector3[0];
    }

    public class NavMeshAgent : Behaviour
    {
        public int areaMask { get; set; } = -1;
        public bool updatePosition { get; set; } = true;
        public bool updateRotation { get; set; } = true;
        public bool updateUpAxis { get; set; } = true;
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public bool autoRepath { get; set; } = true;
        public bool autoTraverseOffMeshLink { get; set; } = true;
        public bool autoBraking { get; set; } = true;
        public float speed { get; set; } = 3.5f;
        public float angularSpeed { get; set; } = 120f;
        public Vector3 velocity { get; set; }
        public Vector3 nextPosition { get; set; }
        public Vector3 destination { get; set; }

        // No path is ever planned.
        public bool isOnNavMesh => false;
        public bool pathPending => false;
        public NavMeshPath path { get; } = new NavMeshPath();
        public Vector3 desiredVelocity => Vector3.zero;

        public void ResetPath() { }
    }

    public static class NavMesh
    {
        static readonly string[] areas = { "Walkable", "Not Walkable", "Jump", "Sand" };

        // The index of a named area, -1 when there is none.
        public static int GetAreaFromName(string areaName) => System.Array.IndexOf(areas, areaName);
    }
}
