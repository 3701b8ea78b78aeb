// Stand-in for the Unity engine's rendering (the engine is not on this machine): cameras, renderers, particles and blank art hold values; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        [SerializeField] float m_FieldOfView = 60f;
        [SerializeField] bool m_Orthographic;
        [SerializeField] float m_OrthographicSize = 5f;

        public float fieldOfView { get => m_FieldOfView; set => m_FieldOfView = value; }
        public bool orthographic { get => m_Orthographic; set => m_Orthographic = value; }
        public float orthographicSize { get => m_OrthographicSize; set => m_OrthographicSize = value; }
        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;

        // The first enabled camera tagged MainCamera.
        public static Camera main
        {
            get
            {
                foreach (var camera in FindObjectsOfType<Camera>())
                    if (camera.enabled && camera.CompareTag("MainCamera")) return camera;
                return null;
            }
        }

        // Screen pixels per unit at distance 1 (perspective) or in all (orthographic) along the view axis.
        float Scale(float depth) => pixelHeight * 0.5f /
            (orthographic ? orthographicSize : depth * (float)Math.Tan(fieldOfView * 0.5f * Math.PI / 180.0));

        // A pinhole projection of the point as seen from this camera: x and y in pixels, z the depth.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var local = transform.InverseTransformPoint(position);
            float scale = Scale(local.z);
            return new Vector3(pixelWidth * 0.5f + local.x * scale, pixelHeight * 0.5f + local.y * scale, local.z);
        }

        // The inverse of WorldToScreenPoint: the point at that pixel and depth z.
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float scale = Scale(position.z);
            return transform.TransformPoint(new Vector3((position.x - pixelWidth * 0.5f) / scale, (position.y - pixelHeight * 0.5f) / scale, position.z));
        }

        // The inverse of WorldToScreenPoint: a ray from the camera through that pixel.
        public Ray ScreenPointToRay(Vector3 position)
        {
            float scale = Scale(1f);
            var local = new Vector3((position.x - pixelWidth * 0.5f) / scale, (position.y - pixelHeight * 0.5f) / scale, 1f);
            if (orthographic)
                return new Ray(transform.TransformPoint(new Vector3(local.x, local.y, 0f)), transform.forward);
            return new Ray(transform.position, transform.TransformDirection(local));
        }
    }

    public class Renderer : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] Material m_Material;
        [NonSerialized] bool instanced;

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }

        public Material sharedMaterial { get => m_Material; set { m_Material = value; instanced = false; } }

        // As in the engine, reading material gives this renderer its own copy of the shared one.
        public Material material
        {
            get
            {
                if (!instanced && m_Material)
                {
                    m_Material = new Material(m_Material);
                    instanced = true;
                }
                return m_Material;
            }
            set => sharedMaterial = value;
        }

        // World bounds: those of the mesh of this object's MeshFilter, else a point at the transform.
        public Bounds bounds
        {
            get
            {
                var filter = GetComponent<MeshFilter>();
                return filter && filter.sharedMesh ? WorldBounds(transform, filter.sharedMesh.bounds) : new Bounds(transform.position, Vector3.zero);
            }
        }

        // The world box around the corners of a local box.
        internal static Bounds WorldBounds(Transform t, Bounds local)
        {
            float[] min = { float.MaxValue, float.MaxValue, float.MaxValue }, max = { float.MinValue, float.MinValue, float.MinValue };
            for (int i = 0; i < 8; i++)
            {
                var c = t.TransformPoint(new Vector3((i & 1) == 0 ? local.min.x : local.max.x, (i & 2) == 0 ? local.min.y : local.max.y, (i & 4) == 0 ? local.min.z : local.max.z));
                float[] v = { c.x, c.y, c.z };
                for (int k = 0; k < 3; k++)
                {
                    min[k] = Math.Min(min[k], v[k]);
                    max[k] = Math.Max(max[k], v[k]);
                }
            }
            return new Bounds(new Vector3((min[0] + max[0]) / 2, (min[1] + max[1]) / 2, (min[2] + max[2]) / 2), new Vector3(max[0] - min[0], max[1] - min[1], max[2] - min[2]));
        }
    }

    public class MeshRenderer : Renderer
    {
        public bool receiveShadows { get; set; } = true;
    }

    public class SpriteRenderer : Renderer
    {
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] Sprite m_Sprite;

        public Color color { get => m_Color; set => m_Color = value; }
        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
    }

    public class ParticleSystemRenderer : Renderer
    {
    }

    public class MeshFilter : Component
    {
        [SerializeField] Mesh m_Mesh;

        public Mesh sharedMesh { get => m_Mesh; set => m_Mesh = value; }
    }

    // Blank art: a mesh keeps its vertices and bounds.
    public class Mesh : Object
    {
        Vector3[] m_Vertices = new Vector3[0];

        public Bounds bounds { get; set; }

        public Vector3[] vertices
        {
            get => (Vector3[])m_Vertices.Clone();
            set
            {
                m_Vertices = (Vector3[])value.Clone();
                RecalculateBounds();
            }
        }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0)
            {
                bounds = default;
                return;
            }
            var b = new Bounds(m_Vertices[0], Vector3.zero);
            foreach (var v in m_Vertices) b.Encapsulate(v);
            bounds = b;
        }
    }

    public class Shader : Object
    {
        public static Shader Find(string name) => new Shader { name = name };
    }

    // Blank art: a material keeps its shader, color and values.
    public class Material : Object
    {
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            CopyPropertiesFromMaterial(source);
        }

        public Shader shader { get; set; }

        public Color color { get; set; } = Color.white;

        public void SetFloat(string name, float value) => floats[name] = value;

        public void CopyPropertiesFromMaterial(Material source)
        {
            color = source.color;
            foreach (var pair in source.floats) floats[pair.Key] = pair.Value;
        }
    }

    public class Texture : Object
    {
    }

    public class Texture2D : Texture
    {
        static Texture2D white;

        public static Texture2D whiteTexture => white ? white : (white = new Texture2D());
    }

    public class Sprite : Object
    {
    }

    // Nothing is simulated: a particle system only knows whether it was told to play.
    public class ParticleSystem : Component
    {
        public struct MainModule
        {
            readonly ParticleSystem system;

            internal MainModule(ParticleSystem system)
            {
                this.system = system;
            }

            public float startSpeedMultiplier { get => system.startSpeedMultiplier; set => system.startSpeedMultiplier = value; }
        }

        float startSpeedMultiplier = 1f;

        public MainModule main => new MainModule(this);
        public bool isPlaying { get; private set; }
        public bool isEmitting => isPlaying;

        public void Play(bool withChildren = true) => isPlaying = true;
        public void Stop() => isPlaying = false;
    }

    public static class Gizmos
    {
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }
}
