// Stand-in for EzySlice, which is not on this machine: a plane cuts a mesh's bounding box in two boxes, no geometry is cut.
using UnityEngine;

namespace EzySlice
{
    public sealed class SlicedHull
    {
        readonly Bounds upper, lower;

        internal SlicedHull(Bounds upper, Bounds lower)
        {
            this.upper = upper;
            this.lower = lower;
        }

        public GameObject CreateUpperHull(GameObject original, Material crossSectionMaterial) => Create(original, "Upper Hull", upper, crossSectionMaterial);

        public GameObject CreateLowerHull(GameObject original, Material crossSectionMaterial) => Create(original, "Lower Hull", lower, crossSectionMaterial);

        static GameObject Create(GameObject original, string name, Bounds bounds, Material crossSectionMaterial)
        {
            var hull = new GameObject(name);
            hull.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = name, bounds = bounds };
            var source = original.GetComponent<Renderer>();
            hull.AddComponent<MeshRenderer>().sharedMaterial = source ? source.sharedMaterial : crossSectionMaterial;
            return hull;
        }
    }

    public static class Slicer
    {
        static float Get(Vector3 v, int k) => k == 0 ? v.x : k == 1 ? v.y : v.z;

        static Vector3 Set(Vector3 v, int k, float value)
        {
            if (k == 0) v.x = value;
            else if (k == 1) v.y = value;
            else v.z = value;
            return v;
        }

        // Cuts the object's mesh bounds by the plane through position facing direction (world space) along the
        // plane normal's main local axis; null when the object has no mesh or the plane misses the bounds.
        public static SlicedHull Slice(this GameObject obj, Vector3 position, Vector3 direction)
        {
            var filter = obj.GetComponent<MeshFilter>();
            if (!filter || !filter.sharedMesh) return null;
            Bounds b = filter.sharedMesh.bounds;
            Vector3 p = obj.transform.InverseTransformPoint(position), n = obj.transform.InverseTransformDirection(direction);
            int k = 0;
            for (int i = 1; i < 3; i++)
                if (System.Math.Abs(Get(n, i)) > System.Math.Abs(Get(n, k))) k = i;
            float nk = Get(n, k);
            if (nk == 0) return null;
            // Where the plane crosses the axis through the centre of the bounds.
            float cut = Get(p, k);
            for (int i = 0; i < 3; i++)
                if (i != k) cut -= Get(n, i) * (Get(b.center, i) - Get(p, i)) / nk;
            float min = Get(b.min, k), max = Get(b.max, k);
            if (cut <= min || cut >= max) return null;
            var low = new Bounds();
            low.SetMinMax(b.min, Set(b.max, k, cut));
            var high = new Bounds();
            high.SetMinMax(Set(b.min, k, cut), b.max);
            return nk > 0 ? new SlicedHull(high, low) : new SlicedHull(low, high);
        }
    }
}
